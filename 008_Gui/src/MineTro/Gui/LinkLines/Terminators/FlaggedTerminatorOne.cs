using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    /// <summary>
    /// An arrow head: a triangle whose tip is the origin, filled or outlined by the flag.
    /// The filled one carries the name that a new line end has by default.
    /// </summary>
    public class FlaggedTerminatorOne : ILineTerminatorProvider
    {
        private readonly bool _isFill;

        public FlaggedTerminatorOne(bool isFill)
        {
            _isFill = isFill;
        }

        #region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return _isFill ? "ArrowClosed" : "ArrowOpen"; }
        }

        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            var size = new Size(8 * scale, 10 * scale);
            connectPoint = new Point(0, size.Height);

            var figure = new PathFigure { StartPoint = new Point(0, 0), IsClosed = true, IsFilled = _isFill };
            figure.Segments.Add(new LineSegment(new Point(size.Width / 2, size.Height), true));
            figure.Segments.Add(new LineSegment(new Point(-size.Width / 2, size.Height), true));

            return new PathGeometry(new[] { figure });
        }

        #endregion
    }
}
