/*
 * Converts an integer to a boolean by checking whether it appears in a pipe-separated list of
 * integers given as the converter parameter. EqualIsTrue chooses which boolean means a match. A
 * null value or a null parameter counts as no match. The conversion is one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using MineTro.Utils;
using System.Linq;
using MineTro.Data;

namespace MineTro.Gui.ValueConverters
{
    public class IntToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Defaults to false, which means a match returns false and a miss returns true unless this
        /// is set.
        /// </summary>
        private bool _equalIsTrue;
        public bool EqualIsTrue
        {
            get { return _equalIsTrue; }
            set { _equalIsTrue = value; }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing value or parameter is treated like a value not found in the list.
            if (value == null)
            {
                return !EqualIsTrue;
            }

            if (parameter == null)
            {
                return !EqualIsTrue;
            }

            // For example, parameter "10|12|14" with value 12 is a match and returns EqualIsTrue.
            var fontSize = Converter.ToValue<int>(value);
            var fontsizes = GetParamValues(parameter.ToString());

            if (fontsizes.Contains(fontSize))
            {
                return EqualIsTrue;
            }
            return !EqualIsTrue;
        }


        private int[] GetParamValues(string parameter)
        {
            // Each part between '|' characters is parsed with Converter.ToValue<int>.
            var values = parameter.Split('|');
            var result = new int[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                result[i] = Converter.ToValue<int>(values[i]);
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
