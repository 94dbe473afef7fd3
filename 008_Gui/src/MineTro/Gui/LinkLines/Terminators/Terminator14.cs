/*
 * Builds a stroked double-chevron terminator for a link line. Two open V shapes are stacked along
 * the y axis, both pointing toward the origin. A shaft runs from the origin to the connect point
 * where the line attaches.
 */
using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    public class Terminator14 : ILineTerminatorProvider
    {
        public Terminator14()
        {
        }

        #region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return "Terminator type 14"; }
        }

        /// <summary>
        /// All coordinates grow linearly with scale. With scale 1, each chevron is 7 wide and 10
        /// tall, the tips sit at (0,0) and (0,10), and connectPoint is (0,20).
        /// </summary>
        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            Size size = new Size(7 * scale, 10 * scale);

            connectPoint = new Point(0, size.Height * 2);

            PathFigure figure1 = new PathFigure();
            figure1.StartPoint = new Point(-size.Width / 2, size.Height);
            figure1.IsClosed = false;
            // Open and unfilled, so the chevron renders as two strokes rather than a triangle.
            figure1.IsFilled = false;
            figure1.Segments.Add(new LineSegment(new Point(0, 0), true));
            figure1.Segments.Add(new LineSegment(new Point(size.Width / 2, size.Height), true));

            // The second chevron repeats the first one height lower, so its tip lands on the first
            // chevron's open ends.
            PathFigure figure2 = new PathFigure();
            figure2.StartPoint = new Point(-size.Width / 2, size.Height * 2);
            figure2.IsClosed = false;
            figure2.IsFilled = false;
            figure2.Segments.Add(new LineSegment(new Point(0, size.Height), true));
            figure2.Segments.Add(new LineSegment(new Point(size.Width / 2, size.Height * 2), true));

            // The shaft joins both chevron tips to connectPoint, so the mark reaches the line.
            PathFigure figure3 = new PathFigure();
            figure3.StartPoint = new Point(0, 0);
            figure3.IsClosed = false;
            figure3.IsFilled = false;
            figure3.Segments.Add(new LineSegment(connectPoint, true));






            return new PathGeometry(new PathFigure[] { figure1, figure2, figure3 });
        }

        #endregion
    }
}
