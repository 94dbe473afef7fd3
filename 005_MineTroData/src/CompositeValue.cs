/*
 * Holds either a value of type T or an enum value of type K and records which setter ran last.
 * IsSetValue is true while SetValue was assigned after Value, so a new instance reports true until
 * Value is set. IsNull is true only when Value was assigned last and holds null.
 */
using System;

namespace MineTro.Data
{
    public class CompositeValue<T, K>
    {
        private T value;
        private K setValue;
        private bool isNullValue;

        /// <summary>
        /// K is checked once here, so an instance with a non-enum K can never exist; construction
        /// throws NotSupportedException instead.
        /// </summary>
        public CompositeValue()
        {
            if (!typeof(K).IsEnum)
                throw new NotSupportedException("Set value must be enum");
        }

        public T Value 
        {
            get
            {
                return value;
            }
            
            set 
            {
                this.value = value;
                isNullValue = true;
            }
        }

        public K SetValue 
        {
            get
            {
                return setValue;
            }
            
            set 
            {
                setValue = value;
                isNullValue = false;
            }
        }

        public bool IsNull
        {
            get
            {
                return isNullValue && Value == null;
            }
        }

        public bool IsSetValue
        {
            get 
            {
                return isNullValue == false;
            }
        }
    }
}
