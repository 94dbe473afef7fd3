/*
 * Loads the XAML and attaches a ColorAnimator, seeded with backgroundBrush's current color, whose
 * callback writes each color it reports back into that brush.
 */
using MineTro.Wpf.Controls;

namespace MineTro.Presenter
{
    /// <summary>
    /// Interaction logic for BackgroundColor.xaml
    /// </summary>
    public partial class BackgroundColor
    {
        public BackgroundColor()
        {
            InitializeComponent();

            var c = new ColorAnimator(backgroundBrush.Color, true, c1 => backgroundBrush.Color = c1) { RelativeSpeed = 0.1 };
        }
    }
}
