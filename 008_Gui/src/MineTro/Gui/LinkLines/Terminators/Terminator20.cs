using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    /// <summary>
    /// A half arrow: one stroke on the other side from Terminator13, and the line to the tip.
    /// </summary>
    public class Terminator20 : ILineTerminatorProvider
    {
        #region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return "Terminator20"; }
        }

        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            var s = new Size(7 * scale, 10 * scale);
            connectPoint = new Point(0, s.Height);

            var side = new PathFigure { StartPoint = new Point(s.Width / 2, s.Height), IsClosed = false, IsFilled = false };
            side.Segments.Add(new LineSegment(new Point(0, 0), true));
            var middle = new PathFigure { StartPoint = new Point(0, 0), IsClosed = false, IsFilled = false };
            middle.Segments.Add(new LineSegment(connectPoint, true));

            return new PathGeometry(new[] { side, middle });
        }

        #endregion
    }
}
