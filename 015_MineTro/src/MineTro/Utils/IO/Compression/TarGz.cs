/*
 * Packs files into a gzip-compressed tar stream and reads such streams back, either extracting
 * every file under a directory or pulling one named entry into memory. The directory overload of
 * Compress turns each file path into a forward-slash name relative to that directory and hands the
 * list to the entry overload, which writes one tar header plus contents per item in list order.
 * Decompress and GetStream walk entries in archive order and skip directory entries.
 */
namespace MineTro.Utils.IO.Compression
{
    using System.Collections.Generic;
    using System.IO;

    using ICSharpCode.SharpZipLib.GZip;
    using ICSharpCode.SharpZipLib.Tar;


    public static class TarGz
    {
        /// <summary>
        /// 压缩目录
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="writer"></param>
        public static void Compress(string directory, Stream writer)
        {
            // Recurses into all subdirectories, so nested files become entries whose names keep
            // their subfolder path.
            string[] files = Directory.GetFiles(directory, "*.*", SearchOption.AllDirectories);

            List<IPackageItem> items = new List<IPackageItem>(files.Length);
            foreach (string assetPath in files)
            {
                // Strips the directory prefix, then any leading separator, then switches to '/'
                // separators; for directory C:\a and file C:\a\b\c.txt this gives \b\c.txt, then
                // b\c.txt, then b/c.txt.
                string shortName = assetPath.Remove(0, directory.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
                PackageFileItem item = new PackageFileItem(assetPath, shortName);
                items.Add(item);
            }
            Compress(items, writer);
        }

        /// <summary>
        /// Compresses the specified entries.
        /// </summary>
        /// <param name="entries">The entries.</param>
        /// <param name="writer">The output stream.</param>
        public static void Compress(IList<IPackageItem> entries, Stream writer)
        {
            GZipOutputStream gzos = new GZipOutputStream(writer);
            using (TarOutputStream tarOutputStream = new TarOutputStream(gzos))
            {
                foreach (IPackageItem entry in entries)
                {
                    using (Stream input = entry.OpenStream())
                    {
                        string shortName = entry.Name;
                        // Every entry gets the same fixed mode and is written as a regular file.
                        TarHeader tarHeader = new TarHeader { Name = shortName, Mode = 33216 };
                        tarHeader.TypeFlag = TarHeader.LF_NORMAL;
                        // The header size is read from the input's Length, so each item's stream
                        // must report its length before any bytes are copied.
                        tarHeader.Size = input.Length;
                        TarEntry tarEntry = new TarEntry(tarHeader);
                        tarOutputStream.PutNextEntry(tarEntry);

                        // CloseEntry finishes the current entry before the next header can be
                        // written.
                        StreamHelper.Copy(input, tarOutputStream);
                        tarOutputStream.CloseEntry();
                    }
                }
            }
        }

        /// <summary>
        ///  解压Stream
        /// </summary>
        /// <param name="reader"></param>
        public static void Decompress(Stream reader, string directory)
        {
            // The base path always ends with a separator, which the containment check below relies
            // on.
            string basePath = GetBasePath(directory);
            using (GZipInputStream s = new GZipInputStream(reader))
            {
                using (TarInputStream tarIn = new TarInputStream(s))
                {
                    TarEntry tarEntry;
                    while ((tarEntry = tarIn.GetNextEntry()) != null)
                    {
                        if (tarEntry.IsDirectory)
                            continue;

                        // Resolving to a full path collapses segments such as .. so the check sees
                        // where the file would really land.
                        string fileName = Path.GetFullPath(Path.Combine(basePath, tarEntry.Name));
                        // Entries that resolve outside the base are skipped; with base C:\out\ an
                        // entry named ../x.txt becomes C:\x.txt and is dropped, and the trailing
                        // separator keeps C:\out2\x.txt from passing as inside C:\out.
                        if (!fileName.StartsWith(basePath, System.StringComparison.OrdinalIgnoreCase))
                            continue;

                        string directoryName = Path.GetDirectoryName(fileName);
                        // Parent folders are created on demand because directory entries
                        // themselves are skipped.
                        if (!Directory.Exists(directoryName))
                        {
                            Directory.CreateDirectory(directoryName);
                        }

                        using (Stream write = System.IO.File.Create(fileName))
                        {
                            tarIn.CopyEntryContents(write);
                        }
                    }
                }
            }
        }

        private static string GetBasePath(string directory)
        {
            // A null or empty directory extracts into the current working directory.
            string basePath = string.IsNullOrEmpty(directory) ? Directory.GetCurrentDirectory() : Path.GetFullPath(directory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return basePath;
        }

        /// <summary>
        /// 获取资源流
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Stream GetStream(Stream reader, string name)
        {
            using (GZipInputStream s = new GZipInputStream(reader))
            {
                using (TarInputStream tarIn = new TarInputStream(s))
                {
                    TarEntry entry;
                    while ((entry = tarIn.GetNextEntry()) != null)
                    {
                        if (entry.IsDirectory)
                            continue;
                        // The match is an exact, case-sensitive comparison, and the first matching
                        // entry wins.
                        if (entry.Name == name)
                        {
                            // The entry is buffered fully in memory and rewound so the caller
                            // reads from its start after the archive streams are disposed.
                            MemoryStream stream = new MemoryStream();
                            tarIn.CopyEntryContents(stream);
                            stream.Seek(0L, SeekOrigin.Begin);
                            return stream;
                        }
                    }
                }
            }
            // Reached when no file entry has the requested name.
            return null;
        }
    } // end class
}
