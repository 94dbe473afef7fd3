/*
 * Translates each value of the DashStyle enumeration into a frozen WPF
 * System.Windows.Media.DashStyle. The static constructor builds the lookup table and the
 * AllDashStyles array once, before either member is first used. ToMediaDashStyle then only reads
 * from that table, so every call for a given value returns the same shared instance.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Windows;

namespace MineTro.Data
{
	/// <summary>
	/// Provides extension methods for the <see cref="DashStyle"/> enumeration.
	/// </summary>
	public static class DashStylesHelper
	{
		/// <summary>
		/// Lookup from enum value to WPF dash style, filled only in the static constructor; a value
		/// with no entry makes the indexer in ToMediaDashStyle throw KeyNotFoundException.
		/// </summary>
		private static Dictionary<DashStyle, System.Windows.Media.DashStyle> _translationMap;

		static DashStylesHelper()
		{
			AllDashStyles = (DashStyle[])Enum.GetValues(typeof(DashStyle));

			_translationMap = new Dictionary<DashStyle, System.Windows.Media.DashStyle>();

			// Shared dash offset for every pattern; zero makes each pattern start at the beginning
			// of its first dash.
			var x = 0d;

			_translationMap[DashStyle.Pattern0] = System.Windows.Media.DashStyles.Solid;
			// WPF dash arrays alternate dash and gap lengths, measured in multiples of the pen
			// thickness: with a 2-pixel pen, { 4, 4 } draws an 8-pixel dash followed by an 8-pixel
			// gap.
			_translationMap[DashStyle.Pattern1] = new System.Windows.Media.DashStyle(new[] { 4d, 4d }, x);
			_translationMap[DashStyle.Pattern2] = new System.Windows.Media.DashStyle(new[] { 1d, 4d }, x);
			_translationMap[DashStyle.Pattern3] = new System.Windows.Media.DashStyle(new[] { 8d, 4d, 1d, 4d }, x);
			_translationMap[DashStyle.Pattern4] = new System.Windows.Media.DashStyle(new[] { 8d, 5d }, x);
			_translationMap[DashStyle.Pattern5] = new System.Windows.Media.DashStyle(new[] { 1d, 5d }, x);
			_translationMap[DashStyle.Pattern6] = new System.Windows.Media.DashStyle(new[] { 4d, 9d, 1d, 5d }, x);
			_translationMap[DashStyle.Pattern7] = new System.Windows.Media.DashStyle(new[] { 4d, 9d, 1d, 5d, 1d, 5d }, x);
			_translationMap[DashStyle.Pattern8] = new System.Windows.Media.DashStyle(new[] { 8d, 5d, 8d, 5d, 1d, 5d }, x);
			_translationMap[DashStyle.Pattern9] = new System.Windows.Media.DashStyle(new[] { 20d, 5d, 4d, 5d }, x);
			_translationMap[DashStyle.Pattern10] = new System.Windows.Media.DashStyle(new[] { 20d, 5d, 4d, 5d, 4d, 5d }, x);
			_translationMap[DashStyle.Pattern11] = new System.Windows.Media.DashStyle(new[] { 1d, 3d }, x);
			_translationMap[DashStyle.Pattern12] = new System.Windows.Media.DashStyle(new[] { 4d, 3d, 1d, 3d }, x);
			_translationMap[DashStyle.Pattern13] = new System.Windows.Media.DashStyle(new[] { 4d, 3d, 1d, 3d, 1d, 3d }, x);
			_translationMap[DashStyle.Pattern14] = new System.Windows.Media.DashStyle(new[] { 4d, 3d, 4d, 3d, 1d, 3d }, x);
			_translationMap[DashStyle.Pattern15] = new System.Windows.Media.DashStyle(new[] { 10d, 3d, 2d, 3d }, x);
			_translationMap[DashStyle.Pattern16] = new System.Windows.Media.DashStyle(new[] { 10d, 3d, 2d, 3d, 2d, 3d }, x);
			_translationMap[DashStyle.Pattern17] = new System.Windows.Media.DashStyle(new[] { 16d, 9d }, x);
			_translationMap[DashStyle.Pattern18] = new System.Windows.Media.DashStyle(new[] { 1d, 9d }, x);
			_translationMap[DashStyle.Pattern19] = new System.Windows.Media.DashStyle(new[] { 16d, 9d, 1d, 9d }, x);
			_translationMap[DashStyle.Pattern20] = new System.Windows.Media.DashStyle(new[] { 16d, 9d, 1d, 9d, 1d, 9d }, x);
			_translationMap[DashStyle.Pattern21] = new System.Windows.Media.DashStyle(new[] { 16d, 9d, 16d, 9d, 1d, 9d }, x);
			_translationMap[DashStyle.Pattern22] = new System.Windows.Media.DashStyle(new[] { 40d, 9d, 8d, 9d }, x);
			_translationMap[DashStyle.Pattern23] = new System.Windows.Media.DashStyle(new[] { 40d, 9d, 8d, 9d, 8d, 9d }, x);
			_translationMap[DashStyle.Pattern24] = new System.Windows.Media.DashStyle(new[] { 2d, 2d }, x);

			// Freezing makes the shared instances read-only, so they can be handed to any caller
			// without being changed.
			foreach (var value in _translationMap.Values)
			{
				if (value != null)
				{
					value.Freeze();
				}
			}
		}
		
		/// <summary>
		/// Returns the cached frozen instance rather than a new copy.
		/// </summary>
		public static System.Windows.Media.DashStyle ToMediaDashStyle(this DashStyle style)
		{
			return _translationMap[style];
		}

		/// <summary>
		/// Holds every declared DashStyle value, in the order Enum.GetValues returns them, which is
		/// sorted by underlying value.
		/// </summary>
		public static DashStyle[] AllDashStyles { get; private set; }
	}
}
