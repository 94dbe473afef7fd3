/*
 * Builds an open, unfilled line-end shape: a stem from the tip at the origin down to the connect
 * point, crossed near its lower end by two horizontal bars of equal width. The second bar sits a
 * fixed offset below the first, at the connect point itself, and every measure scales with the
 * given factor.
 */
using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    public class Terminator24 : ILineTerminatorProvider
    {
        #region Ctors

        public Terminator24()
        {
        }

        #endregion //Ctors

        #region Public Properties

        public string TerminatorName { get { return "Terminator24"; } }

        #endregion //Public Properties

        #region Public Methods and Operators

        /// <summary>
        /// Example with scale 1: the first bar spans x from -5 to 5 at y=10, the second bar the
        /// same width at y=14, and the stem runs from (0,0) to the connect point (0,14).
        /// </summary>
        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            // create geometry 
            var termSize = new Size(10 * scale, 10 * scale);
            double termOffset = 4 * scale;

            // define end point
            connectPoint = new Point(0, termSize.Height + termOffset);

            // create sides path figure
            var side1 = new PathFigure { StartPoint = new Point(-termSize.Width / 2, termSize.Height) };
            foreach (PathFigure side in new[] { side1 })

            {
                side.IsClosed = false;
                side.IsFilled = false;
                // Unlike Terminator13, this stroke is horizontal, from -w/2 to +w/2 at height h.
                side.Segments.Add(new LineSegment(new Point(termSize.Width / 2, termSize.Height), true));
            }

            // create base path figure
            var side3 = new PathFigure
            {
                StartPoint = new Point(0, 0),
                IsClosed = false,
                IsFilled = false
            };
            side3.Segments.Add(new LineSegment(connectPoint, true));

            // create base path figure
            var side4 = new PathFigure
            {
                StartPoint = new Point(-termSize.Width / 2, termSize.Height + termOffset),
                IsClosed = false,
                IsFilled = false
            };
            // The second bar's y equals connectPoint.Y, so it crosses the stem exactly where the
            // link line joins.
            side4.Segments.Add(new LineSegment(new Point(termSize.Width / 2, termSize.Height + termOffset), true));

            // create terminator geometry
            return new PathGeometry(new[] { side1, side3, side4 });
        }

        #endregion //Public Methods and Operators
    }
}
