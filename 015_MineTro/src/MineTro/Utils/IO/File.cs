/*
 * Small file helpers: an MD5 hash of a file's contents as lowercase hex, file sizes alone or
 * summed, and fire-and-forget byte writes. Both WriteAllBytesAsync overloads queue the private
 * WriteAllBytes onto the thread pool and return at once; it writes the file and reports success or
 * the caught exception through the optional callback.
 */
namespace MineTro.Utils.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;


    /// <summary>
    /// 文件读取帮助类
    /// </summary>
    public static class File
    {
        /// <summary>
        /// Gets the md5 file hash.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public static string GetMd5FileHash(string filePath)
        {
            // Null, empty and missing paths all raise ArgumentException before any hashing starts.
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
            {
                throw new ArgumentException(@"文件不存在");
            }
            using (MD5 md5 = MD5.Create())
            {
                using (Stream stream = System.IO.File.OpenRead(filePath))
                {
                    byte[] hash = md5.ComputeHash(stream);
                    StringBuilder builder = new StringBuilder();
                    // Each of the 16 hash bytes becomes two lowercase hex digits, giving a
                    // 32-character string; a byte of 0x0A appends "0a".
                    for (int i = 0; i < hash.Length; i++)
                    {
                        builder.Append(hash[i].ToString("x2"));
                    }
                    return builder.ToString();
                }
            }
        }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public static long GetLength(string filePath)
        {
            // A missing path raises ArgumentException here rather than reaching FileInfo.
            if (!System.IO.File.Exists(filePath))
            {
                throw new ArgumentException(@"文件不存在");
            }
            FileInfo info = new FileInfo(filePath);
            return info.Length;
        }

        /// <summary>
        /// Gets the file lenghts.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <returns></returns>
        public static long GetFileLenghts(IEnumerable<string> files)
        {
            long total = 0L;
            // Any missing file makes GetLength throw, so no partial total is returned; an empty
            // sequence returns 0.
            foreach (string file in files)
            {
                total += GetLength(file);
            }
            return total;
        }

        /// <summary>
        /// 异步写入文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="bytes"></param>
        public static void WriteAllBytesAsync(string filePath, byte[] bytes)
        {
            // No callback is passed, so a failed write is caught and silently dropped.
            ThreadPool.QueueUserWorkItem(o => WriteAllBytes(filePath, bytes, null));
        }

        /// <summary>
        /// 异步写入文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="bytes"></param>
        public static void WriteAllBytesAsync(string filePath, byte[] bytes, IOResultCallback callback)
        {
            // The callback runs on a thread-pool thread, not on the caller's thread.
            ThreadPool.QueueUserWorkItem(o => WriteAllBytes(filePath, bytes, callback));
        }

        /// <summary>
        /// 将字节写入文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="bytes"></param>
        private static void WriteAllBytes(string filePath, byte[] bytes, IOResultCallback callback)
        {
            try
            {
                // Creates the file or overwrites an existing one.
                System.IO.File.WriteAllBytes(filePath, bytes);
                if (callback != null)
                {
                    callback(new FileIOResult(FileIOResult.IOResult.Success, filePath));
                }
            }
            catch (Exception ex)
            {
                // Any exception from the write, or from a Success callback that throws, lands
                // here, so such a callback is invoked a second time with Failed.
                if (callback != null)
                {
                    callback(new FileIOResult(FileIOResult.IOResult.Failed, filePath, ex));
                }
            }
        }

        #region // delegate

        /// <summary>
        /// 文件IO操作回调函数
        /// </summary>
        /// <param name="result"></param>
        public delegate void IOResultCallback(FileIOResult result);

        #endregion
    } // end class
}
