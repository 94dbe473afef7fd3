/*
 * Builds an open, unfilled line-end marker from two separate strokes, a stem from the origin to
 * the connect point and a crossbar through that point, all sized by the scale factor.
 */
using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
	public class Terminator15 : ILineTerminatorProvider
	{		
		#region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return "Parallel Lines"; }
        }

		public Geometry CreateTerminator(double scale, out Point connectPoint)
		{
			// The marker box is 7 by 10 units times scale, so at scale 1 the crossbar runs from
			// (-3.5, 10) to (3.5, 10).
			var s = new Size(7*scale, 10*scale);
			// The connect point is the bottom centre, where the stem meets the crossbar.
			connectPoint = new Point(0, s.Height);
            var vertLine1 = new PathFigure
            {
                StartPoint = new Point(-s.Width / 2, s.Height),
                IsClosed = false,
                IsFilled = false
            };
			vertLine1.Segments.Add(new LineSegment(new Point(s.Width/2, s.Height), true));
            var vertLine2 = new PathFigure
            {
                StartPoint = new Point(0, 0),
                IsClosed = false,
                IsFilled = false
            };
			vertLine2.Segments.Add(new LineSegment(connectPoint, true));
			var geom =new PathGeometry(new[]{vertLine1,
			                                 vertLine2});
			return geom;
		}

		#endregion
	}
}
