using System.Windows;
using System.Windows.Input;
using MineTro.Wpf.Controls;

namespace MineTro.Wpf.Gestures
{
    /// <summary>
    /// Zooms a <see cref="ZoomableCanvas"/> with the mouse wheel while Ctrl is held; the canvas
    /// keeps the center of its viewport in place.
    /// </summary>
    public class ZoomScroll : GestureBase
    {
        private const double WheelStep = 1.1;

        public ZoomScroll(FrameworkElement target)
            : base(target)
        {
        }

        private ZoomableCanvas Canvas
        {
            get { return (ZoomableCanvas)_target; }
        }

        protected override void Initialize()
        {
            _target.PreviewMouseWheel += Target_PreviewMouseWheel;
        }

        private void Target_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                return;

            ZoomToValue(Canvas.ZoomFactor * (e.Delta > 0 ? WheelStep : 1 / WheelStep));
            e.Handled = true;
        }

        /// <summary>
        /// Sets the zoom factor (1 is 100%), ending any running viewport transition first.
        /// </summary>
        public void ZoomToValue(double zoomFactor)
        {
            Canvas.StopViewportTransition();
            Canvas.ZoomFactor = zoomFactor;
        }
    }
}
