/*
 * Temporary file-system item whose constructor passes true to the shared base, where TemporaryFile
 * passes false.
 */
namespace MineTro.Utils.IO
{
    public class TemporaryDirectory : TemporaryFileSystemItem
    {
        public TemporaryDirectory() : base(true) { }
    }
}
