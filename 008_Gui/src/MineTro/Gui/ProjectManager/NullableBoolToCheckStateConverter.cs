using System;
using System.Windows.Data;
using MineTro.Data;

namespace MineTro.Gui.ProjectManager
{
    public class NullableBoolToCheckStateConverter : IValueConverter
    {
        #region IValueConverter Members
        
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var nullableBool = (ThreeState)value;
            return nullableBool == ThreeState.Indeterminate? (bool?)null : (nullableBool == ThreeState.Checked);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var b = value as bool?;
            if (!b.HasValue) return ThreeState.Indeterminate;
            return b.Value? ThreeState.Checked : ThreeState.Unchecked;
        }

        #endregion IValueConverter Members
    }
}
