using System.Windows.Media;

namespace MineTro.Gui
{
    /// <summary>
    /// Gives the brush that text without a colour of its own is drawn with.
    /// </summary>
    public interface IAutomaticColorResolver
    {
        Brush GetAutomaticColor();
    }
}
