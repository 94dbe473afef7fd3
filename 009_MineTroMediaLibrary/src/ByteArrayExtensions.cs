using System.IO;

namespace MineTro.MediaLibrary
{
    /// <summary>
    /// Checks on the content of a library file before it becomes a resource.
    /// </summary>
    internal static class ByteArrayExtensions
    {
        /// <summary>
        /// Throws when the file held nothing.
        /// </summary>
        public static void Validate(this byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                throw new InvalidDataException("The media library file is empty.");
            }
        }
    }
}
