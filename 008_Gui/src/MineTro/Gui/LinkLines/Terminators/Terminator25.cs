/*
 * Builds a terminator that is a single unfilled crossbar lying across the y axis, centered on it.
 */
using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    public class Terminator25 : ILineTerminatorProvider
    {
        public Terminator25()
        {
        }

        #region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return "Terminator type 25"; }
        }

        /// <summary>
        /// The bar sits at y = length, and connectPoint is its midpoint. With scale 2 it runs from
        /// (-10,6) to (10,6) and connects at (0,6).
        /// </summary>
        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            double length = 3 * scale;
            double width = 10 * scale;

            connectPoint = new Point(0, length);

            PathFigure figure = new PathFigure();
            figure.StartPoint = new Point(-width / 2, length);
            figure.IsClosed = false;
            figure.IsFilled = false;

            figure.Segments.Add(new LineSegment(new Point(width / 2, length), true));

            return new PathGeometry(new PathFigure[] { figure });
        }

        #endregion
    }
}
