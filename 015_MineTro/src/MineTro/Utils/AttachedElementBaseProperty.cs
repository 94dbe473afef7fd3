using System;

namespace MineTro.Utils
{
    /// <summary>
    /// A property that any <see cref="ElementBase"/> can hold a value for.
    /// </summary>
    public class AttachedElementBaseProperty
    {
        public AttachedElementBaseProperty(Type propertyType, object defaultValue)
        {
            PropertyType = propertyType;
            DefaultValue = defaultValue;
        }

        public Type PropertyType { get; private set; }

        public object DefaultValue { get; private set; }

        /// <summary>
        /// A value is valid when it is of the property's type, or null for a reference type.
        /// </summary>
        public bool IsValidValue(object value)
        {
            if (value == null)
                return !PropertyType.IsValueType;
            return PropertyType.IsInstanceOfType(value);
        }
    }
}
