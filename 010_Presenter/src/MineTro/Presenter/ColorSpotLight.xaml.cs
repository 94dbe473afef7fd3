/*
 * Animates the first gradient-stop colour of three spotlight shapes and moves them around the
 * canvas. Each ColorAnimator starts from the stop's current colour and writes new values back
 * through its setter lambda. A SpotLightAnimator then moves all three shapes. None of the
 * animators is kept in a field.
 */
using System.Windows.Media;

namespace MineTro.Presenter
{
    public partial class ColorSpotLight
    {
        public ColorSpotLight()
        {
            InitializeComponent();
            var aColor = ((GradientBrush)spotLightA.Fill).GradientStops[0].Color;
            // The colour read on the previous line is the starting value, so the XAML decides the
            // initial hue.
            var a = new ColorAnimator(aColor, false, color => ((GradientBrush)spotLightA.Fill).GradientStops[0].Color = color, 1, 1, null);
            a.RelativeSpeed = 0.1;
            a.Start(false);

            var bColor = ((GradientBrush)spotLightB.Fill).GradientStops[0].Color;
            var b = new ColorAnimator(bColor, false, color => ((GradientBrush)spotLightB.Fill).GradientStops[0].Color = color, 1, 1, null);
            b.RelativeSpeed = 0.1;
            b.Start(false);

            var cColor = ((GradientBrush)spotLightC.Fill).GradientStops[0].Color;
            var c = new ColorAnimator(cColor, false, color => ((GradientBrush)spotLightC.Fill).GradientStops[0].Color = color, 1, 1, null);
            c.RelativeSpeed = 0.1;
            c.Start(false);
            new SpotLightAnimator(canvas, new[] { spotLightA, spotLightB, spotLightC }, 0.3, 0.1, 1, 0.8);
        }
    }
}
