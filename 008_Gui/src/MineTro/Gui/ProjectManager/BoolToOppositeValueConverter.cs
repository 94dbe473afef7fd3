/*
 * Inverts a bound boolean for one-way bindings; converting back throws.
 */
using System;
using System.Windows.Data;

namespace MineTro.Gui.ProjectManager
{
    public class BoolToOppositeValueConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value makes the unboxing cast throw.
            return !((bool) value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
