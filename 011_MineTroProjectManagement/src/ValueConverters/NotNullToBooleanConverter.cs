/*
 * WPF converter for one-way bindings that returns true for any non-null value and false for null;
 * converting back throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;
using MineTro.Data.ProjectManagement;
using System.Windows;

namespace MineTro.ProjectManagement.ValueConverters
{
    public class NotNullToBooleanConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(value == null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
