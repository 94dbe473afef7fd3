using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.LinkLines.Terminators
{
    /// <summary>
    /// The plain line end: no shape, the line runs to its end point.
    /// </summary>
    public class NoTerminator : ILineTerminatorProvider
    {
        #region ILineTerminatorProvider Members

        public string TerminatorName
        {
            get { return "NoTerminator"; }
        }

        public Geometry CreateTerminator(double scale, out Point connectPoint)
        {
            connectPoint = new Point(0, 0);
            return null;
        }

        #endregion
    }
}
