using System;
using System.Windows.Media;

namespace MineTro.Gui
{
    /// <summary>
    /// Resolves the automatic text colour through the function it is given.
    /// </summary>
    public class GenericAutomaticColorResolver : IAutomaticColorResolver
    {
        private readonly Func<Brush> _getColor;

        public GenericAutomaticColorResolver(Func<Brush> getColor)
        {
            _getColor = getColor;
        }

        public Brush GetAutomaticColor()
        {
            return _getColor();
        }
    }
}
