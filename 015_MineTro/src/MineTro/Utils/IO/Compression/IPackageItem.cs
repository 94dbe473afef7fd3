using System.IO;

namespace MineTro.Utils.IO.Compression {
    /// <summary>
    /// Represents a package item, for example a file in the ZIP package.
    /// </summary>
    public interface IPackageItem {

        /// <summary>
        /// Opens the file in the ZIP package for reading.
        /// </summary>
        /// <returns>The unpacked stream.</returns>
        System.IO.Stream OpenStream();

        /// <summary>
        /// Gets the file name of the package item.
        /// </summary>
        string Name { get; }
    }
}
