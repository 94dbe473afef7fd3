/*
 * Turns a bound pair of integers, a zero-based current index and a page count, into a position
 * label for a gallery preview. Any other input, or a case with nothing worth showing, yields an
 * empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MineTro.Utils.Logging;

namespace MineTro.MainApplication.MapGallery
{
    public class MapPreviewImagePagePromptionConverter : IMultiValueConverter
    {
        public object Convert(object[] values,
            Type targetType, object parameter, CultureInfo culture)
        {
            if(!values.IsEmpty() &&
                values.Length >= 2 &&
                values[0] is int &&
                values[1] is int)
            {
                try
                {
                    var current = (int)values[0];
                    var count = (int)values[1];

                    // An index of -1 or a count of one or less yields no label. For example,
                    // current 2 and count 5 give "3 / 5", because the index is zero-based.
                    if(current != -1 && count > 1)
                        return string.Format("Pozice: {0} / {1}",
                            current + 1, count);

                    return string.Empty;
                }
                catch(Exception e)
                {
                    Logger.Shared.Log(LogSeverity.Error,e);
                    return string.Empty;
                }
            }

            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, 
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }

}
