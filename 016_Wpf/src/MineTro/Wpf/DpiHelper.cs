/*
 * Reads the system DPI once, in the static constructor, by showing a hidden zero-size window and
 * scaling 96 by its device transform. The values stay fixed for the life of the process. The first
 * use must happen on a thread that can create WPF windows.
 */
using System.Windows;
using System.Windows.Media;

namespace MineTro.Wpf {
    public static class DpiHelper {
        public static readonly double SystemDpiX;
        public static readonly double SystemDpiY;

        static DpiHelper() {
            // Create a temp window to get the current system DPI values and hide immediately out of sight
            var wnd = new Window { Width = 0, Height = 0, 
                                   WindowState = WindowState.Minimized, 
                                   WindowStyle = WindowStyle.None, 
                                   ShowInTaskbar = false, ShowActivated = false };
            wnd.Show();
            try {
                // A factor of 1.25 gives 96 * 1.25 = 120 DPI.
                var dpiTransform = PresentationSource.FromVisual(wnd).CompositionTarget.TransformToDevice;
                SystemDpiX = 96 * dpiTransform.M11;
                SystemDpiY = 96 * dpiTransform.M22;
            } finally {
                // Closing in `finally` keeps the window from staying open if reading the transform
                // throws.
                wnd.Close();
            }
        }
    }
}
