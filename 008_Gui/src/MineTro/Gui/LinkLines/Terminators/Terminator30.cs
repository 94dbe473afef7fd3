using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    /// <summary>
    /// A filled square set on its corner at the end of the line.
    /// </summary>
    public class Terminator30 : ILineTerminatorProvider
    {
        #region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return "Terminator30"; }
        }

        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            double half = 4 * scale;
            connectPoint = new Point(0, half * 2);

            var figure = new PathFigure { StartPoint = new Point(0, 0), IsClosed = true, IsFilled = true };
            figure.Segments.Add(new LineSegment(new Point(half, half), true));
            figure.Segments.Add(new LineSegment(connectPoint, true));
            figure.Segments.Add(new LineSegment(new Point(-half, half), true));

            return new PathGeometry(new[] { figure });
        }

        #endregion
    }
}
