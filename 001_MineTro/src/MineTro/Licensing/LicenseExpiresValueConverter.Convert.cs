using System;
using System.Globalization;

namespace MineTro.Licensing
{
    public partial class LicenseExpiresValueConverter
    {
        /// <summary>
        /// A licence without an expiry date never expires; otherwise the date is shown.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? expiry = value as DateTime?;
            return expiry.HasValue ? expiry.Value.ToString("d", culture) : "Never".Localize();
        }
    }
}
