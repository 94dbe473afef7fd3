using System;
using System.Collections.Generic;
using System.Linq;

namespace MineTro
    {
    /// <summary>
    /// Adds a number of helpful extensions to the System.Enum type. (Experimental!)
    /// </summary>
public static class EnumExtensions
        {
        private static void MustBeEnum<T>(bool requireFlags)
            {
            if (!typeof(T).IsEnum)
                throw new ArgumentException(
                    string.Format( "Type '{0}' is not an enum", 
                    typeof(T).FullName));

            if (requireFlags && !Attribute.IsDefined(typeof(T), 
                typeof(FlagsAttribute)))
                throw new ArgumentException(
                    string.Format("Type '{0}' doesn't have the 'Flags' attribute",
                    typeof(T).FullName));
            }

        /// <summary>
        /// Same as Flags.HasFlag, but without the type checking.
        /// </summary>
        public static bool IsFlagSet<T>(this T value, T flag)
            where T : struct
            {
            MustBeEnum<T>(true);
            long lValue = Convert.ToInt64(value);
            long lFlag = Convert.ToInt64(flag);
            return lFlag != 0 && (lValue & lFlag) == lFlag;
            }

        /// <summary>
        /// Iterates through a list of flags.
        /// </summary>
        public static IEnumerable<T> GetFlags<T>(this T value)
            where T : struct
            {
            MustBeEnum<T>(true);
            foreach (T flag in Enum.GetValues(typeof(T)).Cast<T>())
                if (value.IsFlagSet(flag)) yield return flag;
            }

        /// <summary>
        /// Sets a given flag.
        /// </summary>
        public static T SetFlags<T>(this T value, T flags, bool on)
           where T : struct
            {
            MustBeEnum<T>(true);
            long lValue = Convert.ToInt64(value);
            long lFlag = Convert.ToInt64(flags);
            if (on)
                {
                lValue |= lFlag;
                }
            else
                {
                lValue &= (~lFlag);
                }

            return (T)Enum.ToObject(typeof(T), lValue);
            }

        /// <summary>
        /// Sets a given flag.
        /// </summary>
        public static T SetFlags<T>(this T value, T flags)
            where T : struct
            {
            return SetFlags(value, flags, true);
            }

        /// <summary>
        /// Clears a given flag.
        /// </summary>
        public static T ClearFlags<T>(this T value, T flags)
            where T : struct
            {
            return SetFlags(value, flags, false);
            }

        /// <summary>
        /// Combines a list of flags.
        /// </summary>
        public static T CombineFlags<T>(this IEnumerable<T> flags)
            where T : struct
            {
            MustBeEnum<T>(true);
            long lValue = 0;
            foreach (T flag in flags)
                {
                long lFlag = Convert.ToInt64(flag);
                lValue |= lFlag;
                }
            return (T)Enum.ToObject(typeof(T), lValue);
            }

        /// <summary>
        /// Returns the description, if specified, for an enumeration value.
        /// </summary>
        public static string GetDescription<T>(this T value)
            where T : struct
            {
            MustBeEnum<T>(false);
            string sName = Enum.GetName(typeof(T), value);
            if (sName != null)
                {
                System.Reflection.FieldInfo oField = 
                    typeof(T).GetField(sName);
                if (oField != null)
                    {
                    System.ComponentModel.DescriptionAttribute oAttrib =
                        Attribute.GetCustomAttribute(oField,
                        typeof(System.ComponentModel.DescriptionAttribute))
                        as System.ComponentModel.DescriptionAttribute;
                    if (oAttrib != null)
                        {
                        return oAttrib.Description;
                        }
                    }
                }

            return null;
            }
        }
    }
