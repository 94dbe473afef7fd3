/*
 * Converts between day spans and weeks, months or years using fixed lengths of 7, 30 and 365 days,
 * in both directions, with fractional counts allowed.
 */
using System;

namespace MineTro.Utils {
	public static class DateTimeHelper {
		public static double TotalWeeks(DateTime reference, TimeSpan span) {
			return span.TotalDays / 7.0;
		}

		/// <summary>
		/// For example, a 45-day span gives 1.5 months, and AddMonths(d, 1.5) moves d forward by 45
		/// days.
		/// </summary>
		public static double TotalMonths(DateTime reference, TimeSpan span) {
			return span.TotalDays / 30.0;
		}

		public static double TotalYears(DateTime reference, TimeSpan span) {
			return span.TotalDays / 365.0;
		}

		public static DateTime AddWeeks(DateTime dateTime, double weeks) {
			return dateTime.AddDays(weeks * 7);
		}

		public static DateTime AddMonths(DateTime dateTime, double months) {
			return dateTime.AddDays(months * 30);
		}

		public static DateTime AddYears(DateTime dateTime, double years) {
			return dateTime.AddDays(years * 365);
		}
	}
}
