/*
 * Maps a ResourcesDurationUnit to its MsgStr display text for WPF bindings, in one direction only.
 */
using System;
using System.Windows.Data;
using MineTro.Utils.Logging;
using MineTro.Data;

namespace MineTro.GUI {
	public class ResourceDurationUnitToStringConverter : IValueConverter{

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// Null or any value that is not a ResourcesDurationUnit skips the switch and passes
			// through unchanged.
			if(value is ResourcesDurationUnit) {
				ResourcesDurationUnit permission = (ResourcesDurationUnit)value;
				switch(permission) {
					case ResourcesDurationUnit.Minutes:
						return MsgStr.Minutes;
					case ResourcesDurationUnit.Hours:
						return MsgStr.Hours;
					case ResourcesDurationUnit.Days:
						return MsgStr.Days;
					case ResourcesDurationUnit.Weeks:
						return MsgStr.Weeks;
					case ResourcesDurationUnit.Months:
						return MsgStr.Months;
					case ResourcesDurationUnit.Years:
						return MsgStr.Years;
					// An undefined enum value, such as one cast from an unlisted integer, is
					// logged as a warning and returned as is.
					default:
						Logger.Shared.Log(LogSeverity.Warning, "could not get translation for the resourceduration",permission);
						break;
				}
			} 
			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// Two-way bindings would throw here, so bind this converter one-way.
			throw new NotSupportedException();
		}

		#endregion
	}
}
