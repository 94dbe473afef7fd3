using System.Windows.Media;

namespace MineTro.Gui
{
    /// <summary>
    /// Whether the graphics hardware draws effects (blur, shadows) fast enough to use them.
    /// </summary>
    public static class RenderCapabilityHelper
    {
        public static bool UseEffects
        {
            get { return RenderCapability.Tier >> 16 == 2; }
        }
    }
}
