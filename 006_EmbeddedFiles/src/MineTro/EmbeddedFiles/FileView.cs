/*
 * Wraps one attachment for display in a file list, exposing its name, alias, editing state and
 * enabled state with property-change notifications. DisplayAs falls back to the resource's
 * original file name when the alias is null or empty. Setting Alias notifies both Alias and
 * DisplayAs so bound views refresh.
 */
using System.ComponentModel;
using System.IO;
using System.Threading;
using MineTro.Data;

// ReSharper disable once CheckNamespace
namespace MineTro.EmbeddedFiles
{
    public class FileView : System.ComponentModel.INotifyPropertyChanged
    {
        public FileView(FileListView fileListView, Attachment emFile, TopicNode node)
        {
            FileListView = fileListView;
            EmbeddedFile = emFile;
            // _info is set only when the resource file exists on disk; otherwise it stays null.
            var path =node.Document.GetResourcePath(EmbeddedFile.ResourceID);
            if (File.Exists(path))
            {
                _info = new FileInfo(path);
            }
        }

        public string FileName => ResourceManager.GetResourceWithId(EmbeddedFile.ResourceID).OriginalFilename;

        public string Alias
        {
            get
            {
                return EmbeddedFile.Alias;
            }
            set
            {
                EmbeddedFile.Alias = value; OnPropertyChanged("DisplayAs"); OnPropertyChanged("Alias"); 
            }
        }
        public string DisplayAs {
            get { return string.IsNullOrEmpty(Alias) ? FileName : Alias; }
        }

        /// <summary>
        /// Compares by reference, so an equal but separate Attachment instance does not match.
        /// </summary>
        public bool IsParent(Attachment emfile) { return ReferenceEquals(emfile,EmbeddedFile); }

        public event PropertyChangedEventHandler PropertyChanged;
        private bool _isEditing;

        public bool IsEditing
        {
            get { return _isEditing; }
            // Raises IsEditing only when the value actually changes.
            set { if (value != _isEditing) { _isEditing = value; OnPropertyChanged("IsEditing"); } }
        }

 
        protected virtual void OnPropertyChanged(string name)
        {
            // CompareExchange with null for both arguments reads the delegate atomically into a
            // local, so a handler removed after the check cannot cause a null invocation.
            var handler = Interlocked.CompareExchange(ref PropertyChanged, null, null);
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private FileInfo _info;
        private FileListView _fileListView;
        private Attachment _emFile;
        private FileListView FileListView { get { return _fileListView; } set { _fileListView = value; } }
        /// <summary>
        /// Items start enabled.
        /// </summary>
        private bool _isEnabled = true;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { if (value != _isEnabled) { _isEnabled = value; OnPropertyChanged("IsEnabled"); } }
        }

        public Attachment EmbeddedFile { get { return _emFile; } private set { _emFile = value; } }
    }
}
