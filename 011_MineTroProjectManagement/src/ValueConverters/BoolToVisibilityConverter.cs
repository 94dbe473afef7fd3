/*
 * Maps a bool to Visibility for one-way bindings, using Collapsed rather than Hidden for the off
 * state.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MineTro.ProjectManagement.ValueConverters
{
	public class BoolToVisibilityConverter : IValueConverter
	{
		bool _VisibleWhenFalse;
		public bool VisibleWhenFalse
		{
			get { return _VisibleWhenFalse; }
			set { _VisibleWhenFalse = value; }
		}

		#region IValueConverter implementation
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// With VisibleWhenFalse set, false gives Visible and true gives Collapsed.
			var bval = (bool)value;
			return (VisibleWhenFalse
				? !bval
				: bval) ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
