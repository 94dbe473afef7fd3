using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    /// <summary>
    /// A filled half arrow head: the triangle on one side of the line.
    /// </summary>
    public class Terminator21 : ILineTerminatorProvider
    {
        #region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return "Terminator21"; }
        }

        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            var s = new Size(7 * scale, 10 * scale);
            connectPoint = new Point(0, s.Height);

            var figure = new PathFigure { StartPoint = new Point(0, 0), IsClosed = true, IsFilled = true };
            figure.Segments.Add(new LineSegment(new Point(-s.Width / 2, s.Height), true));
            figure.Segments.Add(new LineSegment(connectPoint, true));

            return new PathGeometry(new[] { figure });
        }

        #endregion
    }
}
