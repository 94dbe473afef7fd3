/*
 * Converts between HeaderFooterImagePosition and its underlying int, for example to bind a
 * selection index.
 */
using System;
using System.Windows.Data;
using MineTro.Data;

namespace MineTro.Gui.ValueConverters
{
    public class ImagePositionToIntConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws unless value is exactly a boxed HeaderFooterImagePosition.
            HeaderFooterImagePosition position = (HeaderFooterImagePosition)value;
            return (int)position;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws unless value is a boxed int.
            int index = (int)value;
            return (HeaderFooterImagePosition)index;
        }

        #endregion
    }
}
