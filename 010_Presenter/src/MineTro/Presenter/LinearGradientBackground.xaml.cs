/*
 * Loads a gradient and starts a ColorAnimator on each of its three stops, each writing new colours
 * back to its stop through a setter lambda.
 */
using System.Windows.Media;
using System.Windows.Controls;

namespace MineTro.Presenter
{
    public partial class LinearGradientBackground : UserControl
    {
        public LinearGradientBackground()
        {
            InitializeComponent();
            new ColorAnimator(StopStart.Color, false, x => StopStart.Color = x, 1d, 1d, null).Start(false);
            new ColorAnimator(StopMiddle.Color, false, x => StopMiddle.Color = x, 1d, 1d, null).Start(false);
            new ColorAnimator(StopEnd.Color, false, x => StopEnd.Color = x, 1d, 1d, null).Start(false);
        }
    }
}
