/*
 * One-way display converter that shows a positive sequence number as its digits and returns an
 * empty string for zero or negatives, so 7 becomes "7" and 0 becomes "".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MineTro.MainApplication.ValueConverters
{
	public class SequenceNumberToTextConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value must be a boxed int; null or another type throws when unboxed.
			int sequenceNumber = (int)value;
			if (sequenceNumber > 0)
			{
				return sequenceNumber.ToString();
			}
			return "";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
