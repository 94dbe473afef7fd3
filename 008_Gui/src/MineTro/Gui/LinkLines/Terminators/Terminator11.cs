using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    /// <summary>
    /// An open arrow head of two strokes; the line runs on to its tip.
    /// </summary>
    public class Terminator11 : ILineTerminatorProvider
    {
        #region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return "Terminator11"; }
        }

        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            var s = new Size(7 * scale, 10 * scale);
            connectPoint = new Point(0, 0);

            var figure = new PathFigure { StartPoint = new Point(-s.Width / 2, s.Height), IsClosed = false, IsFilled = false };
            figure.Segments.Add(new LineSegment(new Point(0, 0), true));
            figure.Segments.Add(new LineSegment(new Point(s.Width / 2, s.Height), true));

            return new PathGeometry(new[] { figure });
        }

        #endregion
    }
}
