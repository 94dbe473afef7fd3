/*
 * Supplies a named package entry whose content is a byte array held in memory.
 */
using System.IO;

namespace MineTro.Utils.IO.Compression
{
    public class PackageInMemoryItem : IPackageItem
    {
        string _nameProperty;
        byte [] _dataProperty;
        public PackageInMemoryItem (string name, byte [] data)
        {
            _nameProperty = name;
            _dataProperty = data;
        }

        /// <summary>
        /// Each call returns a new stream starting at the beginning of the same array, so the entry
        /// can be read more than once.
        /// </summary>
        public Stream OpenStream ()
        {
            return new MemoryStream(_dataProperty);
        }

        public string Name {
            get {
                return _nameProperty;
            }
        }
    }
}
