/*
 * Turns a bound number into a fraction of a fixed amount given as the converter parameter. It
 * suits one-way bindings only, since ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MineTro.MainApplication.ValueConverters
{
    /// <summary>
    ///     A value converter that divides the value by the parameter.
    /// </summary>
    public class DivideValueConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        ///     Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">
        ///     The type of the binding target property.
        /// </param>
        /// <param name="parameter">The double to divide by.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>The value divided by the parameter.</returns>
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Both inputs go through System.Convert, so numbers or numeric strings work. For value
            // 30 and parameter "2" the result is 15.0, and a null value counts as 0.
            var textHeight = System.Convert.ToDouble(value);
            var maxHeight = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
            // Double division never throws. A parameter of 0 gives positive or negative infinity,
            // or NaN when the value is also 0. The result is always a boxed double, whatever
            // targetType asks for.
            return textHeight/maxHeight;
        }

        /// <summary>
        ///     Converts a value back.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">A parameter.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Nothing.</returns>
        /// <remarks>This method is not supported.</remarks>
        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
