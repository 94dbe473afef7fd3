using System.Collections.Generic;

namespace MineTro.Utils.IO
{
    /// <summary>
    /// The summary properties of a file, read and written by <see cref="FileMetadataProvider"/>.
    /// </summary>
    public class FileMetadata
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Category { get; set; }
        public List<string> KeyWords { get; set; }
        public string Author { get; set; }
        public string RevisionNumber { get; set; }
    }
}
