/*
 * Turns a binding value into an image: strings are parsed as absolute URIs, any Uri becomes a
 * BitmapImage, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace MineTro.Wpf
{
    public class UriToImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var projectSettings = value as string;
            
            if(projectSettings != null)
            {
                Uri uri;
                // A string that is not an absolute URI, such as "logo.png", becomes null, so the
                // binding gets null rather than the raw string.
                value = Uri.TryCreate(projectSettings, UriKind.Absolute, out uri) ? uri : null;
            }

            // Values that are neither strings nor Uris pass through unchanged.
            if (value is Uri)
                return new BitmapImage(value as Uri);
            else
                return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
