using System;
using System.Collections;
using System.Globalization;

namespace MineTro.Find
{
	public partial class ResultsStringConverter
	{
		/// <summary>
		/// Turns the list of find results into the number of results found.
		/// </summary>
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			ICollection results = value as ICollection;
			int count = results == null ? 0 : results.Count;
			return "{0} results".Localize().FormatWith( count );
		}
	}
}
