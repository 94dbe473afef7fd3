/*
 * Maps a boolean selection flag to a cursor: true gives the text I-beam, false the arrow.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Input;

namespace MineTro.Gui.Controls
{
    public class ViewIsSelectedToCursorConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is null or not a bool.
            var val = (bool) o;

            if (val)
            {
                return Cursors.IBeam;
            }

            return Cursors.Arrow;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
