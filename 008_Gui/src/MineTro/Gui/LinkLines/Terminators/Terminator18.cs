using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    /// <summary>
    /// A crow's foot with a circle on the line behind it (zero or many).
    /// </summary>
    public class Terminator18 : ILineTerminatorProvider
    {
        #region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return "Terminator18"; }
        }

        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            var s = new Size(10 * scale, 10 * scale);
            var foot = new PathFigure { StartPoint = new Point(-s.Width / 2, 0), IsClosed = false, IsFilled = false };
            foot.Segments.Add(new LineSegment(new Point(0, s.Height), true));
            foot.Segments.Add(new LineSegment(new Point(s.Width / 2, 0), true));
            double space = 2 * scale;
            double radius = 4 * scale;
            connectPoint = new Point(0, s.Height + space + 2 * radius);

            var middle = new PathFigure { StartPoint = new Point(0, 0), IsClosed = false, IsFilled = false };
            middle.Segments.Add(new LineSegment(new Point(0, s.Height + space), true));
            var circle = new PathFigure { StartPoint = new Point(0, s.Height + space), IsClosed = false, IsFilled = false };
            circle.Segments.Add(new ArcSegment(connectPoint, new Size(radius, radius), 0, true, SweepDirection.Counterclockwise, true));
            circle.Segments.Add(new ArcSegment(new Point(0, s.Height + space), new Size(radius, radius), 0, true, SweepDirection.Counterclockwise, true));

            return new PathGeometry(new[] { foot, middle, circle });
        }

        #endregion
    }
}
