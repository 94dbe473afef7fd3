/*
 * Value converter that negates bool values in both directions and returns any other value
 * unchanged, so a binding can show or edit the opposite of a boolean property.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace MineTro.Wpf
{
    public class BooleanInverterConterter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Input that is not a bool, including null, passes through as it is.
            if (value is bool)
                return !(bool)value;

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
        {
            if (value is bool)
                return !(bool)value;

            return value;
        }
    }
}
