namespace MineTro.Data
{
    using System;
    using System.IO;
    using System.Text;
    using MineTro.Utils;
    using MineTro.Utils.IO.Compression;
    using MineTro.Utils.Logging;

    /// <summary>
    /// Provides helper methods for reading properties from MineTro .nm files without need to open them
    /// </summary>
    public static class NMDocumentPackageHelper
    {
        /// <summary>
        /// Returns the version of the document stored in the given file.
        /// </summary>
        /// <param name="filePath">Path of the file.</param>
        /// <returns>
        /// The version number of the document in the file or
        /// <c>null</c>, if the file does not contain a document.
        /// </returns>
        public static float? GetVersion(string filePath)
        {
            using (var inputStream = File.OpenRead(filePath))
            {
                try
                {
                    using (var versionStream = (MemoryStream)TarGz.GetStream(inputStream, "MineTro/fileVersion.txt"))
                    {
                        if (versionStream == null)
                        {
                            return null;
                        }

                        var version = Encoding.Default.GetString(versionStream.ToArray());
                        var result = NumericConverter.ConvertTo<float>(version);

                        return result;
                    }
                }
                catch (Exception ex) when (ex is ApplicationException || ex is ICSharpCode.SharpZipLib.SharpZipBaseException)
                {
                    // Found no file version
                    Logger.Shared.Log(LogSeverity.Error, "could not get version of file", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Determines whether the specified file is a MineTro file.
        /// </summary>
        /// <param name="filePath">The MineTro file's path.</param>
        /// <returns>
        ///     Always <c>true</c>.
        /// </returns>
        public static bool IsMineTroFile(string filePath)
        {
            return true;
        }
    }
}
