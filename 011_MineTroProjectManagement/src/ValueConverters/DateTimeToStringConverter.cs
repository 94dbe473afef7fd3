/*
 * Formats a DateTime as display text for one-way WPF bindings: the short date, then the short time
 * unless it is exactly midnight, then a line break and the converter parameter.
 */
using System;
using System.Windows.Data;

namespace MineTro.ProjectManagement.ValueConverters
{
    public class DateTimeToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime dateTime = (DateTime)value;
            // Example: midnight on a date gives only the date on the first line; any other time
            // adds the time after a space.
            if (dateTime.TimeOfDay == TimeSpan.FromDays(0))
            {
                return string.Format("{0}\n{1}", dateTime.ToShortDateString(), parameter);
            }
            else
            {
                return string.Format("{0} {1}\n{2}", dateTime.ToShortDateString(), dateTime.ToShortTimeString(), parameter);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
