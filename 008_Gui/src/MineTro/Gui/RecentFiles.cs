namespace MineTro.GUI {
    /// <summary>
    /// The recently used files of one file type, named by its extension.
    /// </summary>
    public class RecentFiles {
        private readonly string extension;

        public RecentFiles(string extension) {
            this.extension = extension;
        }
    }
}
