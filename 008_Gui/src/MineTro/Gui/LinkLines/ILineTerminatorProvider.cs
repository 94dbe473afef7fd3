using MineTro.Data;
using System.Windows.Media;
using System.Windows;

namespace MineTro.Gui.LinkLines
{
    public interface ILineTerminatorProvider
    {
        string TerminatorName { get; }

        /// <summary>
        /// Create shape of terminator with specific scale
        /// </summary>
        /// <param name="scale">Default is 1.0</param>
        /// <param name="connectPoint">Relative to the origin of the shape</param>
        Geometry CreateTerminator(double scale, out Point connectPoint);
    }

}
