/*
 * Turns a bound DateTime into whatever RelativeTime.GetRelativeTime returns, for one-way display
 * binding only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MineTro.Presenter.Twitter
{
    public class ToRelativeTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and any non-DateTime value pass through unchanged.
            if (!(value is DateTime))
                return value;

            return RelativeTime.GetRelativeTime((DateTime)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding back to the source is unsupported and throws.
            throw new NotImplementedException();
        }
    }
}
