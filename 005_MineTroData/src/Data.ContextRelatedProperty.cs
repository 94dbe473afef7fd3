using System;
using System.Collections.Generic;
using System.Threading;

namespace MineTro.Data
{
    /// <summary>
    /// Stores values in thread static storage.
    /// </summary>
    public class ContextRelatedProperty
    {
        private static readonly LocalDataStoreSlot ContextDataStore = Thread.AllocateDataSlot();

        /// <summary>
        /// Gets the value for the specified <paramref name="target"/> and the property <paramref name="property"/>.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="target">The target ID.</param>
        /// <param name="property">The name of the property.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The value or defaultValue and no value is found.</returns>
        public static T GetValue<T>(object target, string property, T defaultValue)
        {
            var props = Thread.GetData(ContextDataStore) as Dictionary<object, Dictionary<string, object>>;
            if (props != null && props.ContainsKey(target) && props[target].ContainsKey(property))
            {
                return (T)props[target][property];
            }
            return defaultValue;
        }

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="target">The target to store the value for.</param>
        /// <param name="property">The name of the property.</param>
        /// <param name="value">The value.</param>
        public static void SetValue<T>(object target, string property, T value)
        {
            var props = Thread.GetData(ContextDataStore) as Dictionary<object, Dictionary<string, object>>;
            if (props == null)
            {
                props = new Dictionary<object, Dictionary<string, object>>();
                Thread.SetData(ContextDataStore, props);
            }
            if (!props.ContainsKey(target))
            {
                props.Add(target, new Dictionary<string, object>());
            }
            if (props[target].ContainsKey(property))
            {
                props[target][property] = value;
            }
            else
            {
                props[target].Add(property, value);
            }
        }

        /// <summary>
        /// Clears all stored data.
        /// </summary>
        public static void ClearData()
        {
            Thread.SetData(ContextDataStore, null);
        }
    }
}
