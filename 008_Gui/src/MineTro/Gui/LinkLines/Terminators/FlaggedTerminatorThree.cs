using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    /// <summary>
    /// A reversed arrow head: a triangle whose base lies at the origin and whose tip meets the line,
    /// filled or outlined by the flag.
    /// </summary>
    public class FlaggedTerminatorThree : ILineTerminatorProvider
    {
        private readonly bool _isFill;

        public FlaggedTerminatorThree(bool isFill)
        {
            _isFill = isFill;
        }

        #region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return _isFill ? "Terminator5" : "Terminator6"; }
        }

        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            var size = new Size(8 * scale, 10 * scale);
            connectPoint = new Point(0, size.Height);

            var figure = new PathFigure { StartPoint = new Point(-size.Width / 2, 0), IsClosed = true, IsFilled = _isFill };
            figure.Segments.Add(new LineSegment(new Point(size.Width / 2, 0), true));
            figure.Segments.Add(new LineSegment(connectPoint, true));

            return new PathGeometry(new[] { figure });
        }

        #endregion
    }
}
