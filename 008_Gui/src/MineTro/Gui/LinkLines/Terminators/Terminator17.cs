using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    /// <summary>
    /// A crow's foot with a bar across the line behind it (one or many).
    /// </summary>
    public class Terminator17 : ILineTerminatorProvider
    {
        #region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return "Terminator17"; }
        }

        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            var s = new Size(10 * scale, 10 * scale);
            var foot = new PathFigure { StartPoint = new Point(-s.Width / 2, 0), IsClosed = false, IsFilled = false };
            foot.Segments.Add(new LineSegment(new Point(0, s.Height), true));
            foot.Segments.Add(new LineSegment(new Point(s.Width / 2, 0), true));
            double offset = 4 * scale;
            connectPoint = new Point(0, s.Height + offset);

            var middle = new PathFigure { StartPoint = new Point(0, 0), IsClosed = false, IsFilled = false };
            middle.Segments.Add(new LineSegment(connectPoint, true));
            var bar = new PathFigure { StartPoint = new Point(-s.Width / 2, s.Height + offset), IsClosed = false, IsFilled = false };
            bar.Segments.Add(new LineSegment(new Point(s.Width / 2, s.Height + offset), true));

            return new PathGeometry(new[] { foot, middle, bar });
        }

        #endregion
    }
}
