using System;
using System.Collections.Generic;

namespace MineTro.Data
{
	/// <summary>
	/// Tells whether the items of a selection share one value.
	/// </summary>
	public static class CollectionHelper<T>
	{
		public static bool AreAllSameValue<TValue>(IEnumerable<T> items, Func<T, TValue> selector)
		{
			TValue value;
			return AreAllSameValue(items, selector, out value);
		}

		/// <summary>True when all items give the same value; value is the first item's value.</summary>
		public static bool AreAllSameValue<TValue>(IEnumerable<T> items, Func<T, TValue> selector, out TValue value)
		{
			bool any;
			return AreAllSameValue(items, item => true, out any, selector, out value);
		}

		/// <summary>The same test over the items that pass the filter; any tells whether one did.</summary>
		public static bool AreAllSameValue<TValue>(IEnumerable<T> items, Func<T, bool> filter, out bool any, Func<T, TValue> selector, out TValue value)
		{
			return AreAllSameValue(items, filter, out any, selector, (a, b) => EqualityComparer<TValue>.Default.Equals(a, b) ? 0 : 1, out value);
		}

		/// <summary>The same test, where compare gives 0 for values that count as the same.</summary>
		public static bool AreAllSameValue<TValue>(IEnumerable<T> items, Func<T, bool> filter, out bool any, Func<T, TValue> selector, Func<TValue, TValue, int> compare, out TValue value)
		{
			any = false;
			value = default(TValue);
			foreach (T item in items)
			{
				if (!filter(item))
					continue;
				TValue itemValue = selector(item);
				if (!any)
				{
					any = true;
					value = itemValue;
				}
				else if (compare(value, itemValue) != 0)
					return false;
			}
			return true;
		}
	}
}
