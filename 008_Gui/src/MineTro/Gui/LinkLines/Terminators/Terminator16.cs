using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    /// <summary>
    /// A crow's foot (many): three strokes spread from the line to the end point.
    /// </summary>
    public class Terminator16 : ILineTerminatorProvider
    {
        #region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return "Terminator16"; }
        }

        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            var s = new Size(10 * scale, 10 * scale);
            var foot = new PathFigure { StartPoint = new Point(-s.Width / 2, 0), IsClosed = false, IsFilled = false };
            foot.Segments.Add(new LineSegment(new Point(0, s.Height), true));
            foot.Segments.Add(new LineSegment(new Point(s.Width / 2, 0), true));
            connectPoint = new Point(0, s.Height);

            var middle = new PathFigure { StartPoint = new Point(0, 0), IsClosed = false, IsFilled = false };
            middle.Segments.Add(new LineSegment(connectPoint, true));

            return new PathGeometry(new[] { foot, middle });
        }

        #endregion
    }
}
