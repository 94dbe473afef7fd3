/*
 * Converting back always throws NotSupportedException, so bindings that use this converter must be
 * one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;


namespace MineTro.Licensing
{
    public partial class LicenseExpiresValueConverter : IValueConverter 
    {
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
