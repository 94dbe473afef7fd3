using System;
using System.ComponentModel;
using MineTro.Utils.Logging;

namespace MineTro.Utils
{
    public static partial class Converter
    {
        public static string ToString<T>(T val)
        {
            string s;
            if (!TryGetStringValue<T>(val, out s)) 
                throw new ArgumentException("Unknown Instance for conversion"); 

            return s;
        }

        public static T ToValue<T>(this object obj)
        {
            T t;
            if (! TryGetTValue<T>(obj, out t)) 
                throw new ArgumentException("Unknown Instance for conversion");

            return t;
        }

        public static bool TryGetTValue<T>(object obj, out T ret)
        {
            if (obj is T)
            {
                ret = (T)obj;
                return true;
            }
            ret = default(T);
            if (obj == null)
                return false;
            try
            {
                TypeConverter conv = getTypeConverter(typeof(T));
                ret = obj is string ? (T)conv.ConvertFromInvariantString((string)obj) : (T)conv.ConvertFrom(obj);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Shared.Log(LogSeverity.Error, string.Format("Failed converting {0} to {1}", obj, typeof(T)), ex);
                return false;
            }
        }

        private static TypeConverter getTypeConverter(Type t)
        {
            if (t.IsEnum)
                return new EnumConverter(t);
            else
                return TypeDescriptor.GetConverter(t);
        }

        public static bool TryGetStringValue<T>(object val, out string ret)
        {
            if (val is string)
            {
                ret = (string)val;
                return true;
            }

            TypeConverter conv = getTypeConverter(typeof(T));
            if (conv == null)
            {
                Logger.Shared.Log(LogSeverity.Fatal, "No Type Converter found for:", typeof(T));
                ret = val.ToString();
                return false;
            }

			try
			{
				ret = conv.ConvertToInvariantString(val);
				return true;
			}
			catch (Exception ex)
			{
				Logger.Shared.Log(LogSeverity.Error, string.Format("Failed converting {0} to string", val), ex);
			}

            if (val == null)
            {
                ret = null;
                return false;
            }

        	ret = val.ToString();
        	return false;
        }
    }
}
