using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    /// <summary>
    /// A slanted tick across the end of the line.
    /// </summary>
    public class Terminator29 : ILineTerminatorProvider
    {
        #region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return "Terminator29"; }
        }

        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            var s = new Size(8 * scale, 8 * scale);
            connectPoint = new Point(0, s.Height);

            var tick = new PathFigure { StartPoint = new Point(-s.Width / 2, s.Height), IsClosed = false, IsFilled = false };
            tick.Segments.Add(new LineSegment(new Point(s.Width / 2, 0), true));
            var middle = new PathFigure { StartPoint = new Point(0, 0), IsClosed = false, IsFilled = false };
            middle.Segments.Add(new LineSegment(connectPoint, true));

            return new PathGeometry(new[] { tick, middle });
        }

        #endregion
    }
}
