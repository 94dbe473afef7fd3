/*
 * Builds a terminator from three parts: a crossbar, a stem that runs from the origin through the
 * crossbar, and a circle hung below the stem. The line attaches at the bottom of the circle. Sizes
 * are given in millimetres and multiplied by scale, and no figure is filled.
 */
namespace MineTro.Gui.LinkLines.Terminators
{
	using System.Windows;
	using System.Windows.Media;
	using MineTro.Wpf;
	using MineTro.Utils;

public class Terminator23 : ILineTerminatorProvider
{
	#region ILineTerminatorProvider implementation
		public Terminator23 ()
		{
		}


	public System.Windows.Media.Geometry CreateTerminator (double scale, out Point connectPoint)
	{
		var widthMm = 10d;
		var width = widthMm * scale;
		var heightMm = 10d;
		var height = heightMm * scale;
		var spaceMm = 2d;
		var space = spaceMm * scale;
		var radiusMm = 4d;
		var radius = radiusMm * scale;
		var size = new Size (width, height);
		// At scale 1 the crossbar lies at y 10, the stem ends at y 12, and the circle spans y 12
		// to 20, so the connect point is (0, 20).
		connectPoint = new Point (0, size.Height + 2 * radius + space);

		var figure1 = new PathFigure () {
			StartPoint = new Point (-size.Width/2, size.Height),
			IsClosed = false,
			IsFilled = false,
		}.Set (f => f.Segments.Add (new LineSegment (new Point (size.Width/2, size.Height), true)));
		var figure2 = new PathFigure () {
			StartPoint = new Point (0, 0),
			IsClosed = false,
			IsFilled = false,
		}.Set (f => f.Segments.Add (new LineSegment (new Point (0, size.Height + space), true)));
		var figure3 = new PathFigure () {
			StartPoint = new Point (0, size.Height + space),
			IsClosed = false,
			IsFilled = false,
		}.Set (f => {
			// Two large-arc half circles, drawn between points one diameter apart, join into a
			// full circle of the given radius.
			f.Segments.Add(new ArcSegment(new Point(0, size.Height + space + radius * 2) , new Size (radius, radius), 0, true, SweepDirection.Counterclockwise, true));
			f.Segments.Add(new ArcSegment(new Point(0, size.Height + space) , new Size (radius, radius), 0, true, SweepDirection.Counterclockwise, true));
		});
		var p = new PathGeometry (new [] {
			figure1,
			figure2,
			figure3,
		});
		return p;
	}


	public string TerminatorName {
		get {
			return ResourceStrings.GetDecodedString (32425);
		}
	}
	#endregion
}
}
