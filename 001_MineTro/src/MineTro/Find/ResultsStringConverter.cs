using System;
using System.Globalization;
using System.Windows.Data;

namespace MineTro.Find
{
	/// <summary>
	/// Converter that converts the find results into a readable string
	/// </summary>
	public partial class ResultsStringConverter : IValueConverter
	{
		/// <summary>
		/// Not supported
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			throw new NotSupportedException();
		}
	} // class ResultsStringConverter
} // namespace MineTro.Find
