using System.Windows;

namespace MineTro.Wpf.Controls
{
    public partial class ZoomableCanvas
    {
        /// <summary>
        /// Keeps the center of the viewport on the same spot when the scroll viewer is resized,
        /// as long as <see cref="KeepViewportStable"/> is set.
        /// </summary>
        private void scrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!KeepViewportStable || e.PreviousSize.Width == 0 || e.PreviousSize.Height == 0)
                return;

            this.scrollViewer.ScrollToHorizontalOffset(this.scrollViewer.HorizontalOffset - (e.NewSize.Width - e.PreviousSize.Width) / 2);
            this.scrollViewer.ScrollToVerticalOffset(this.scrollViewer.VerticalOffset - (e.NewSize.Height - e.PreviousSize.Height) / 2);
        }
    }
}
