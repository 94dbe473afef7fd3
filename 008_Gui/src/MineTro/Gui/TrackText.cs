/*
 * Subclasses the PowerGui TrackText control without adding or changing anything.
 */
using PowerGui.Controls;

namespace MineTro.GUI
{
    public class TrackText : PowerGui.Controls.TrackText
    {
        public TrackText()
            : base()
        {
        }
    }
}
