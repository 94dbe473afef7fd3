/*
 * Binding converter that turns an image resource id into a bitmap; it works in one direction only.
 */
using MineTro;
using MineTro.Data;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MineTro.Gui.ValueConverters
{
    public class IdToBitmapConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value becomes null before it reaches ImageHelper.GetBitmapImage.
            string resourceId = value as string;
            return ImageHelper.GetBitmapImage(resourceId);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
