using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MineTro.Gui.Panels
{
    public class IntToVisibilityConverter : IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if (parameter != null)
                {
                    if (value.ToString() == parameter.ToString()) //convert parameter in to string...
                    {
                        return Visibility.Visible;  //If Value and parameter are equal it returns Visible
                    }

                    return Visibility.Collapsed;  //Otherwise it returns Collapsed
                }
                return Visibility.Collapsed;  //If parameter is NUll it returns Collapsed
            }

            return Visibility.Collapsed;  //If Value is null it returns Collapsed
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion Public Methods
    }
}
