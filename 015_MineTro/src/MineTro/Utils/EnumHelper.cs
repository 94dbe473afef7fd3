using System;
using System.Collections.Generic;
using System.Linq;
using MineTro.Utils.Logging;

namespace MineTro.Utils {
	/// <summary>
	/// This class defines methods that help managing
	/// enum values in cyclic manner.
	/// </summary>
	public static class EnumHelper<T> {
		/// <summary>
		/// Checks if type is enum.
		/// </summary>
		static void ThrowIfNotEnum() {
			if (!typeof(T).IsEnum) {
				throw new ArgumentException(string.Format(MsgStr.g, typeof(T).ToString()));
			}
		}

		/// <summary>
		/// define the next value of the given enum.
		/// </summary>
		public static T NextValue(T value) {
			return NextValue(value, new T[] { });
		}

		/// <summary>
		/// Define the next value of the given enum,
		/// excluding the given set of values.
		/// </summary>
		public static T NextValue(T value, params T[] excludeValues) {
			ThrowIfNotEnum();
			var set = new List<T>((T[])(object)Enum.GetValues(typeof(T)));
			if (excludeValues != null && excludeValues.Length > 0) {
				set.RemoveAll((c) => excludeValues.Contains(c));
			}
			return NextValueInSet(value, set);
		}

		/// <summary>
		/// Define the next value of the given enum,
		/// within the given set of values.
		/// </summary>
		public static T NextValueInSet(T value, params T[] set) {
			return NextValueInSet(value, set as IEnumerable<T>);
		}

		public static T NextValueInSet(T value, IEnumerable<T> set) {
			ThrowIfNotEnum();
			List<T> listSet = new List<T>(set);
			int curInd = listSet.IndexOf(value);

			int nextInd = curInd;
			const int StartVal = -1;
			if (nextInd != StartVal) {
				nextInd = nextInd + 1 < listSet.Count ? nextInd + 1 : 0;
				return listSet[nextInd];
			}

			Logger.Shared.Log(LogSeverity.Warning, "Value not found in given set: ", value);
			return value;
		}
	}
}
