using System.IO;
using System.Linq;

namespace MineTro.Utils.IO
{
    /// <summary>
    /// Paths of the program's own folders and file names.
    /// </summary>
    public static class Path
    {
        /// <summary>
        /// The program's folder in the user's local application data, created when missing.
        /// </summary>
        public static string GetLocalAppPath()
        {
            string path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "MineTro");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The name without the characters that a file name cannot hold.
        /// </summary>
        public static string RemoveInvalidFilenameCharacters(string name)
        {
            var invalid = System.IO.Path.GetInvalidFileNameChars();
            return new string(name.Where(c => !invalid.Contains(c)).ToArray());
        }

        /// <summary>
        /// Creates the directory and every missing directory above it.
        /// </summary>
        public static void CreateDirectoryRecursively(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
