using System.Drawing;

namespace MineTro.Utils.Properties
{
    /// <summary>
    /// The images this assembly embeds. Image.png is a blank placeholder for the magnifier's overlay.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Image
        {
            get { return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("MineTro.Utils.Properties.Image.png")); }
        }
    }
}
