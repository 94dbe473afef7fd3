using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MineTro.Presenter
{
    /// <summary>
    /// One light stripe of an aurora layer: its element, its angle from the layer's rotation and,
    /// for stripes with a moving bright band, the gradient stop of that band and the range it moves in.
    /// </summary>
    public class AuroraStripe
    {
        public double AngleOffset;
        public UIElement Element;
        public byte Alpha;

        public double angle;
        public Border border;
        public GradientStop stop;
        public bool isHorizontal;
        public double colorOffsetMin;
        public double colorOffsetMax;
    }
}
