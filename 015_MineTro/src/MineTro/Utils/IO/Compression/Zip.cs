/*
 * Uses SharpZipLib to pack every file under a directory tree into a zip written to a caller's
 * stream, and to unpack a zip file into a folder.
 */
namespace MineTro.Utils.IO.Compression
{
    using ICSharpCode.SharpZipLib.Zip;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public static class Zip
    {
        public static void Compress(string directory, Stream writer)
        {
            using (var outputStream = new ZipOutputStream(writer))
            {
                outputStream.UseZip64 = UseZip64.Off;
                // The body runs once; the break after the file pass ends the loop.
                while (true)
                {
                    var fileNames = Directory.GetFiles(directory, "*", SearchOption.AllDirectories);
                    foreach (var absFile in fileNames)
                    {
                        // Removes the root prefix: with root "root", "root\a\b.txt" becomes
                        // "\a\b.txt", and the trim below yields the entry name "a\b.txt".
                        var relFile = absFile.Remove(0, directory.Length);
                        var entryName = relFile.TrimStart('\\');
                        var entry = new ZipEntry(entryName);
                        // Flags the entry name as Unicode so non-ASCII file names are stored
                        // correctly.
                        entry.IsUnicodeText = true;
                        outputStream.PutNextEntry(entry);
                        using (var stream = File.OpenRead(absFile))
                        {
                            StreamHelper.Copy(stream, outputStream);
                        }
                        outputStream.CloseEntry();
                    }
                    break;
                }
            }
        }

        public static void Extract(string file, string targetDirectory)
        {
            // Null is passed as the file filter.
            new FastZip().ExtractZip(file, targetDirectory, null);
        }
    }
}
