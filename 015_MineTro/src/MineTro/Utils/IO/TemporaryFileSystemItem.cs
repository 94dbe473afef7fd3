using System;
using System.IO;

namespace MineTro.Utils.IO
{
    /// <summary>
    /// A file or directory with a new unique path in the temporary folder, deleted on dispose.
    /// </summary>
    public abstract class TemporaryFileSystemItem : IDisposable
    {
        private readonly bool _isDirectory;

        protected TemporaryFileSystemItem(bool isDirectory)
        {
            _isDirectory = isDirectory;
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
            if (isDirectory)
                Directory.CreateDirectory(Path);
        }

        ~TemporaryFileSystemItem()
        {
            Delete();
        }

        public string Path { get; private set; }

        public void Dispose()
        {
            Delete();
            GC.SuppressFinalize(this);
        }

        private void Delete()
        {
            try
            {
                if (_isDirectory)
                {
                    if (Directory.Exists(Path))
                        Directory.Delete(Path, true);
                }
                else if (System.IO.File.Exists(Path))
                    System.IO.File.Delete(Path);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
