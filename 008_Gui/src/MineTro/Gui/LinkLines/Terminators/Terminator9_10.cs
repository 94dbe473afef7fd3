/*
 * Builds a closed four-point kite outline whose size grows linearly with scale. A flag fixed at
 * construction chooses filled or outlined. The tip sits at the origin, and the line attaches at
 * the opposite tip.
 */
using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    public class Terminator9_10 : ILineTerminatorProvider
    {
        private readonly bool _isFill;

        public Terminator9_10(bool isFill)
            : base()
        {
            _isFill = isFill;
        }

        public string TerminatorName
        {
            get { return _isFill ? ResourceStrings.GetDecodedString(21863) : ResourceStrings.GetDecodedString(21856); }
        }

        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            // At scale 1 the points are (0,0), (3,6), (0,12) and (-3,6), so the shape is twice as
            // tall as it is wide.
            double scaledWidth = 6.0 * scale;
            double scaledHeight = 12.0 * scale;
            var size = new Size(scaledWidth, scaledHeight);

            // The attach point is the far tip, one full height below the origin.
            connectPoint = new Point(0, size.Height);

            var pathFigure = new PathFigure { StartPoint = new Point(0, 0) };
            pathFigure.IsClosed = true;
            pathFigure.IsFilled = _isFill;
            pathFigure.Segments.Add(new LineSegment(new Point(size.Width / 2, size.Height / 2), true));
            pathFigure.Segments.Add(new LineSegment(new Point(0, size.Height), true));
            pathFigure.Segments.Add(new LineSegment(new Point(-size.Width / 2, size.Height / 2), true));

            return new PathGeometry(new[] { pathFigure });
        }
    }
}
