/*
 * Temporary file-system item whose constructor passes false to the shared base, where
 * TemporaryDirectory passes true.
 */
namespace MineTro.Utils.IO
{
    public class TemporaryFile : TemporaryFileSystemItem
    {
        public TemporaryFile() : base (false) {} 
    }
}
