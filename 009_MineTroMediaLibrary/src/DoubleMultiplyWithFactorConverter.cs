/*
 * Multiplies a double binding value by a factor parsed from the converter parameter in invariant
 * culture, so "0.5" turns 200 into 100. Without a parsable parameter the value passes through
 * unchanged, and converting back is refused.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace MineTro.MediaLibrary
{
	// This class can not be obfuscated, since it uses name based xaml references.
	[MineTro.Utils.DoNotObfuscate]
	class DoubleMultiplyWithFactorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (parameter != null)
			{
				double factor;
				if (Double.TryParse(parameter.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out factor))
				{
					return (double)value * factor;
				}
			}
			return (double)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

	}
}
