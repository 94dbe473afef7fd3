/*
 * Flips the sign of double values in both directions, so 2.5 becomes -2.5 and back again; values
 * of any other type, including boxed ints, pass through unchanged.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace MineTro.Wpf {
    public class NegateConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if(value is double) {
                return (double) value*-1;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if(value is double) {
                return (double) value*-1;
            }

            return value;
        }
    }
}
