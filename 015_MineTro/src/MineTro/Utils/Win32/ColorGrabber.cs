using System.Drawing;

namespace MineTro.Utils.Win32
{
    /// <summary>
    /// Reads colours from the screen.
    /// </summary>
    public static class ColorGrabber
    {
        /// <summary>
        /// The colour of the screen pixel at the point, in screen coordinates.
        /// </summary>
        public static Color GetColorFromMousePosition(Point position)
        {
            using (var bitmap = new Bitmap(1, 1))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.CopyFromScreen(position, Point.Empty, new Size(1, 1));
                return bitmap.GetPixel(0, 0);
            }
        }
    }
}
