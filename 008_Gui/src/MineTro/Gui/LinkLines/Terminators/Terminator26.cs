/*
 * Builds an open, unfilled line-end marker from three strokes, all sized by the scale factor: a
 * caret with its apex at the origin, a bar across that apex, and a stem from the apex down to the
 * connect point.
 */
using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
	public class Terminator26 : ILineTerminatorProvider
	{		
		#region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return "Arrow Lines"; }
        }

		public Geometry CreateTerminator(double scale, out Point connectPoint)
		{
			// At scale 1 the box is 7 by 10, so the caret legs end at (-3.5, 10) and (3.5, 10).
			var s = new Size(7*scale, 10*scale);
			connectPoint = new Point(0, s.Height);
            var vertLine1 = new PathFigure
            {
                StartPoint = new Point(-s.Width / 2, s.Height),
                IsClosed = false,
                IsFilled = false
            };
            // Both legs pass through the origin, which forms the apex at the top centre.
            vertLine1.Segments.Add(new LineSegment(new Point(0, 0), true));
			vertLine1.Segments.Add(new LineSegment(new Point(s.Width/2, s.Height), true));

            // This bar lies at y 0, spanning the full width across the apex.
            var horzLine = new PathFigure
            {
                StartPoint = new Point(-s.Width / 2, 0),
                IsFilled = false,
                IsClosed = false
            };
            horzLine.Segments.Add(new LineSegment(new Point(s.Width / 2, 0), true));

            var vertLine2 = new PathFigure
            {
                StartPoint = new Point(0, 0),
                IsClosed = false,
                IsFilled = false
            };
			// The stem joins the apex to the connect point at the bottom centre.
			vertLine2.Segments.Add(new LineSegment(connectPoint, true));

            // The figures stay separate and unclosed, so only strokes are drawn and no area is
            // filled.
            var geom =new PathGeometry(new[]{vertLine1,
			                                 vertLine2,
			                                 horzLine});
			return geom;
		}

		#endregion
	}
}
