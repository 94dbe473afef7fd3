/*
 * Draws a square terminator for two types chosen by the constructor flag: type 7 is filled and
 * type 8 is outline only.
 */
using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    public class Terminator7_8 : ILineTerminatorProvider
    {
        /// <summary>
        /// Set once in the constructor; it chooses both the reported name and the fill.
        /// </summary>
        bool IsTerminator7;

        public Terminator7_8(bool isTerminator7)
        {
            IsTerminator7 = isTerminator7;
        }

        #region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get
            {
                if (IsTerminator7)
                    return "Terminator type 7";
                else
                    return "Terminator type 8";
            }
        }

        /// <summary>
        /// The square spans x from -w/2 to w/2 and y from 0 to h. With scale 1 its corners are
        /// (-3,0), (3,0), (3,6), (-3,6), and connectPoint (0,6) is the middle of the far edge.
        /// </summary>
        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            Size size = new Size(6 * scale, 6 * scale);

            connectPoint = new Point(0, size.Height);

            PathFigure figure = new PathFigure();
            figure.StartPoint = new Point(-size.Width / 2, 0);
            // Only three segments are added; closing the figure draws the fourth edge back to the
            // start point.
            figure.IsClosed = true;
            if (IsTerminator7)
                figure.IsFilled = true;
            else
                figure.IsFilled = false;

            figure.Segments.Add(new LineSegment(new Point(size.Width / 2, 0), true));
            figure.Segments.Add(new LineSegment(new Point(size.Width / 2, size.Height), true));
            figure.Segments.Add(new LineSegment(new Point(-size.Width / 2, size.Height), true));


            return new PathGeometry(new PathFigure[] { figure });
        }

        #endregion
    }
}
