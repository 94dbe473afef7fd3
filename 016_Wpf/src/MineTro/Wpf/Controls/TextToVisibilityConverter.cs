/*
 * Maps bound text to a visibility so that elements showing empty text take no layout space. It
 * works one way only, from source to target.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// Returns <see cref="Visibility.Collapsed"/> for a null or empty string and
    /// <see cref="Visibility.Visible"/> otherwise.
    /// </summary>
    public class TextToVisibilityConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param><param name="targetType">The type of the binding target property.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The "as string" cast turns any non-string value into null. So "" and null give
            // Collapsed, and so does a boxed number such as 5. Only a non-empty string like
            // "Saving" gives Visible.
            return
                String.IsNullOrEmpty(value as string)
                    ? Visibility.Collapsed
                    : Visibility.Visible;
        }

        /// <summary>
        ///   Converts a value. 
        /// </summary>
        /// <returns>
        ///   A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param><param name="targetType">The type to convert to.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reverse conversion is unsupported. A TwoWay or OneWayToSource binding using this
            // converter throws when the target changes.
            throw new NotSupportedException();
        }

        #endregion
    }
}
