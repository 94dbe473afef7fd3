using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    /// <summary>
    /// Two filled arrow heads one behind the other.
    /// </summary>
    public class Terminator22 : ILineTerminatorProvider
    {
        #region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return "Terminator22"; }
        }

        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            var s = new Size(8 * scale, 8 * scale);
            connectPoint = new Point(0, s.Height * 2);

            var figures = new PathFigure[2];
            for (int i = 0; i < 2; i++)
            {
                figures[i] = new PathFigure { StartPoint = new Point(0, i * s.Height), IsClosed = true, IsFilled = true };
                figures[i].Segments.Add(new LineSegment(new Point(s.Width / 2, (i + 1) * s.Height), true));
                figures[i].Segments.Add(new LineSegment(new Point(-s.Width / 2, (i + 1) * s.Height), true));
            }

            return new PathGeometry(figures);
        }

        #endregion
    }
}
