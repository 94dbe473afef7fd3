/*
 * Provides two one-way multi-binding converters for display text. One joins a value with an
 * optional second value in parentheses. The other formats a numeric duration with a localized unit
 * word, which is singular only when the count is exactly 1.
 */
using System;
using System.Windows.Data;
using MineTro.ProjectManagement.OnTopicUI;
using System.Windows;
using System.Windows.Controls;
using MineTro.Extensibility;
using MineTro.Common;

namespace MineTro.ProjectManagement.ValueConverters
{
	public class ResourceToDisplayNameConverter : IMultiValueConverter
	{
		#region IMultiValueConverter implementation
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null or empty second value returns the first value unchanged; "X" and "Y" give "X
			// (Y)", while "X" and "" give "X".
			if (values[1] == null
			    || string.IsNullOrEmpty(values[1].ToString()))
				return values[0];

			return string.Format("{0} ({1})", values[0], values[1]);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
		#endregion
	}

	public class DurationAndUnitToStringConverter : IMultiValueConverter
	{
		#region IMultiValueConverter implementation

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double count = 0;
			// If parsing fails, count is left at 0, so the text shows 0 with the plural unit word.
			double.TryParse(values[0].ToString(), out count);
			var unit = values[1].ToString();
			string positive = unit;
			// A unit name outside these six cases is shown as is, without localization.
			switch (unit) {
			case "Minutes":
				positive = count == 1 ? LocalizeStringExtension.Localize("Minute") : LocalizeStringExtension.Localize("Minutes");
				break;
			case "Hours":
				positive = count == 1 ? LocalizeStringExtension.Localize("Hour") : LocalizeStringExtension.Localize("Hours");
				break;
			case "Days":
				positive = count == 1 ? LocalizeStringExtension.Localize("Day") : LocalizeStringExtension.Localize("Days");
				break;
			case "Weeks":
				positive = count == 1 ? LocalizeStringExtension.Localize("Week") : LocalizeStringExtension.Localize("Weeks");
				break;
			case "Months":
				positive = count == 1 ? LocalizeStringExtension.Localize("Month") : LocalizeStringExtension.Localize("Months");
				break;
			case "Years":
				positive = count == 1 ? LocalizeStringExtension.Localize("Year") : LocalizeStringExtension.Localize("Years");
				break;
			}
			// The parameter is appended directly after the unit with no space. A null parameter
			// adds nothing, so 1.5 with "Hours" gives 1.5 followed by the localized plural.
			return string.Format("{0} {1}{2}", count, positive, parameter);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
