using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    /// <summary>
    /// A cross of two strokes over the end of the line.
    /// </summary>
    public class Terminator19 : ILineTerminatorProvider
    {
        #region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return "Terminator19"; }
        }

        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            var s = new Size(8 * scale, 8 * scale);
            connectPoint = new Point(0, s.Height);

            var stroke1 = new PathFigure { StartPoint = new Point(-s.Width / 2, 0), IsClosed = false, IsFilled = false };
            stroke1.Segments.Add(new LineSegment(new Point(s.Width / 2, s.Height), true));
            var stroke2 = new PathFigure { StartPoint = new Point(s.Width / 2, 0), IsClosed = false, IsFilled = false };
            stroke2.Segments.Add(new LineSegment(new Point(-s.Width / 2, s.Height), true));
            var middle = new PathFigure { StartPoint = new Point(0, 0), IsClosed = false, IsFilled = false };
            middle.Segments.Add(new LineSegment(connectPoint, true));

            return new PathGeometry(new[] { stroke1, stroke2, middle });
        }

        #endregion
    }
}
