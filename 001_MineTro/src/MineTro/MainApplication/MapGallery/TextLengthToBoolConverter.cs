/*
 * Converts a bound value into a boolean for WPF bindings. It returns true only for a non-empty
 * string, and supports only the one-way direction.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace MineTro.MainApplication.MapGallery
{
	public class TextLengthToBoolConverter : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The "as" cast turns null and non-string values into null, so both yield false.
			string s = value as string;
			return !string.IsNullOrEmpty (s);
		}

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException ();
		}
	}
}
