/*
 * Maps a LineStyle to a WPF DoubleCollection dash pattern for data binding, using a fixed table of
 * alternating dash and gap lengths; conversion runs one way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using MineTro.Data;
using LineStyle = MineTro.Data.Graphics.LineStyle;

namespace MineTro.GUI
{
    public class DashStyleToDashArrayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            DoubleCollection dcDashArray = new DoubleCollection();

            // Anything that is not a LineStyle, including null, falls through and returns an empty
            // collection, which WPF draws as a solid line.
            if (value is LineStyle)
            {
                LineStyle ls = (LineStyle)value;
				foreach (double dObj in DashStyleToDashArrayConverter.GetValue(ls)) {
					double d = (double)dObj;
					
					dcDashArray.Add(d);
				}
            }

            return dcDashArray;
        }		
		
		/// <summary>
		/// Lengths alternate dash, gap, dash, gap and are in multiples of the pen thickness; for
		/// example, Dash_Dot {3, 2, 1, 2} draws a 3-long dash, a 2 gap, a 1-long dot and another 2
		/// gap, then repeats.
		/// </summary>
		public static double[] GetValue(LineStyle ls)
		{
			switch (ls)
			{
				
				case LineStyle.Dots:
					return new double[] { 1, 2 };
				case LineStyle.Dashes:
					return new double[] { 3, 2 };
				case LineStyle.Dash_Dot:
					return new double[] { 3, 2, 1, 2 };
				case LineStyle.Long_Dash:
					return new double[] { 7, 3 };
				case LineStyle.Long_Dash_Dot:
					return new double[] { 7, 2, 1, 2 };
				case LineStyle.Long_Dash_Dot_Dot:
					return new double[] { 7, 2, 1, 2, 1, 2 };
			}
			// Any style without a case gets an empty array, meaning no dashing.
			return new double[]{};
		}

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
