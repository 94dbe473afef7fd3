/*
 * Supplies a named package entry whose content comes from a file on disk.
 */
using System.IO;

namespace MineTro.Utils.IO.Compression
{
    public class PackageFileItem : IPackageItem
    {
        string _fileProperty;
        string _nameProperty;
        public PackageFileItem (string filePath, string name)
        {
            _fileProperty = filePath;
            _nameProperty = name;
        }

        /// <summary>
        /// Opens a new read-only stream on each call, so the file must exist at that moment, and
        /// the caller disposes the stream.
        /// </summary>
        public Stream OpenStream ()
        {
            return System.IO.File.OpenRead(_fileProperty);
        }

        public string Name {
            get {
                return _nameProperty;
            }
        }
    }
}
