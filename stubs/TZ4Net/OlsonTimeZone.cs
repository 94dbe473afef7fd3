// Stand-in for TZ4Net (not served by any registry): a time zone of the tz database by its name,
// handed on to TimeZoneConverter and TimeZoneInfo.
using System;
using System.Collections.Generic;
using TimeZoneConverter;

namespace TZ4Net
{
	public class OlsonTimeZone
	{
		readonly TimeZoneInfo _zone;

		OlsonTimeZone(TimeZoneInfo zone)
		{
			_zone = zone;
		}

		/// <summary>The zone with the given tz database name; ArgumentException if there is none.</summary>
		public static OlsonTimeZone GetTimeZone(string name)
		{
			TimeZoneInfo zone;
			if (string.IsNullOrEmpty(name) || !TZConvert.TryGetTimeZoneInfo(name, out zone))
				throw new ArgumentException("unknown time zone: " + name, "name");
			return new OlsonTimeZone(zone);
		}

		public static IEnumerable<string> AllNames
		{
			get { return TZConvert.KnownIanaTimeZoneNames; }
		}

		public TimeSpan RawUtcOffset
		{
			get { return _zone.BaseUtcOffset; }
		}

		public string StandardName
		{
			get { return _zone.StandardName; }
		}

		public string DaylightName
		{
			get { return _zone.DaylightName; }
		}
	}
}
