/*
 * Converts between a string array and one multi-line string for WPF bindings: Convert joins the
 * elements with Environment.NewLine and ConvertBack splits on it. Any other value type passes
 * through unchanged in both directions.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace MineTro.Gui.Presentation
{
    public class StringArrayToStringConverter : IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string[] stringArray = value as string[];
            if (stringArray != null)
            {
                var array = value as string[];
                return string.Join(Environment.NewLine, array);
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                var s = value as string;
                // RemoveEmptyEntries drops blank lines, so joining ["a","","b"] and converting
                // back yields ["a","b"].
                return s.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
            return value;
        }

        #endregion Public Methods
    }
}
