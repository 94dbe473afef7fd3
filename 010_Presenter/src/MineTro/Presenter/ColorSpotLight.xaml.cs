using System.Windows.Media;

namespace MineTro.Presenter
{
    public partial class ColorSpotLight
    {
        public ColorSpotLight()
        {
            InitializeComponent();
            var aColor = ((GradientStop)((GradientBrush)spotLightA.Fill).GradientStops[0]).Color;
            var a = new ColorAnimator(aColor, false, color => ((GradientStop)((GradientBrush)spotLightA.Fill).GradientStops[0]).Color = color, 1, 1, null);
            a.RelativeSpeed = 0.1;
            a.Start(false);

            var bColor = ((GradientStop)((GradientBrush)spotLightB.Fill).GradientStops[0]).Color;
            var b = new ColorAnimator(bColor, false, color => ((GradientStop)((GradientBrush)spotLightB.Fill).GradientStops[0]).Color = color, 1, 1, null);
            b.RelativeSpeed = 0.1;
            b.Start(false);

            var cColor = ((GradientStop)((GradientBrush)spotLightC.Fill).GradientStops[0]).Color;
            var c = new ColorAnimator(cColor, false, color => ((GradientStop)((GradientBrush)spotLightC.Fill).GradientStops[0]).Color = color, 1, 1, null);
            c.RelativeSpeed = 0.1;
            c.Start(false);
            new SpotLightAnimator(canvas, new[] { spotLightA, spotLightB, spotLightC }, 0.3, 0.1, 1, 0.8);
        }
    }
}
