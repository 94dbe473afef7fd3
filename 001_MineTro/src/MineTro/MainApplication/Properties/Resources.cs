using System.IO;

namespace MineTro.MainApplication.Properties
{
    /// <summary>
    /// Files that ship inside the program.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The sample document that the start panel opens and presents.
        /// </summary>
        internal static byte[] MineTro5
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("MineTro.MainApplication.Resources.MineTro5.minetro"))
                using (var copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    return copy.ToArray();
                }
            }
        }
    }
}
