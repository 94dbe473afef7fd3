/*
 * A user control whose glow brush takes one hue through a write-only Color property, spread over
 * three gradient stops.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace MineTro.Presenter
{
    /// <summary>
    /// Interaction logic for DustParticle.xaml
    /// </summary>
    public partial class DustParticle : UserControl
    {
        public DustParticle()
        {
            InitializeComponent();
        }
        public Color Color
        {
            set
            {
                // GlowBrush must hold at least three stops, and only the RGB of the value is kept,
                // not its alpha.
                GradientStop centerStop = GlowBrush.GradientStops[0];
                centerStop.Color = Color.FromArgb(255, value.R, value.G, value.B);

                GradientStop mediumStop = GlowBrush.GradientStops[1];
                // Alpha 102 is 40% of 255, so the glow goes from opaque at stop 0 to transparent
                // at stop 2.
                mediumStop.Color = Color.FromArgb(102, value.R, value.G, value.B);

                GradientStop outterStop = GlowBrush.GradientStops[2];
                outterStop.Color = Color.FromArgb(0, value.R, value.G, value.B);
                
            }
        }
    }
}
