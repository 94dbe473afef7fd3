/*
 * Chooses which per-item buttons the font-set list shows, based on whether a set is built in and
 * whether the data provider counts it as local; the converter parameter names the button. Any
 * value that is not a set collapses the button.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using MineTro.Data;
using MineTro.Gui;

namespace MineTro.MainApplication.Ribbon
{
	public class ModifyFontColorSetButtonVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			IColorSetFontSet colorSetFontSet = value as IColorSetFontSet;
			if (colorSetFontSet == null)
			{
				return Visibility.Collapsed;
			}
			// The parameter must be a string or null; any other type throws on the cast.
			if ((string)parameter == "AllowDelete")
			{
				// Delete shows only for sets that are neither built in nor local.
				return (colorSetFontSet.IsBuiltInSet || DataProvider.IsLocalSet(colorSetFontSet)) ? Visibility.Collapsed : Visibility.Visible;
			}
			if ((string)parameter == "AllowModify")
			{
				return colorSetFontSet.IsBuiltInSet ? Visibility.Visible : Visibility.Collapsed;
			}
			if ((string)parameter == "AllowCreate")
			{
				return colorSetFontSet.IsBuiltInSet ? Visibility.Collapsed : Visibility.Visible;
			}
			// With no parameter, built-in sets get Hidden, which keeps the button's layout space,
			// local custom sets show the button and all others collapse it.
			return colorSetFontSet.IsBuiltInSet ? Visibility.Hidden : (DataProvider.IsLocalSet(colorSetFontSet) ? Visibility.Visible : Visibility.Collapsed);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
