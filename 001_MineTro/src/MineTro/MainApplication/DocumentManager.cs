using System;
using System.IO;
using MineTro.Data;
using MineTro.Gui;
using MineTro.Utils;

namespace MineTro.MainApplication
{
    /// <summary>
    /// Holds the document a window shows, and opens and saves it.
    /// </summary>
    public class DocumentManager
    {
        private const int MaxRecentFiles = 10;

        private Document document;

        /// <summary>
        /// Starts with a new blank document that has not been saved anywhere.
        /// </summary>
        public DocumentManager()
        {
            Document = CreateBlankDocument();
        }

        /// <summary>
        /// A document with one map holding only its central topic, in the user's default theme
        /// when one is set, and with no changes to save.
        /// </summary>
        public static Document CreateBlankDocument()
        {
            var document = new Document();
            var map = new Map();
            Theme theme = Settings.Shared.CustomDefaultThemeId == null ? null : DataProvider.Get(Settings.Shared.CustomDefaultThemeId);
            if (theme != null)
                map.Theme = theme;
            document.AddMap(map);
            document.UndoManager.Clear();
            document.SetManualChangesFlag(false);
            return document;
        }

        /// <summary>
        /// Occurs when another document is set.
        /// </summary>
        public event EventHandler<GenericOldNewValueEventArgs<Document>> DocumentChanged;

        public Document Document
        {
            get { return document; }
            set
            {
                if (document == value)
                    return;
                Document old = document;
                document = value;
                DocumentChanged.RaiseEvent(this, new GenericOldNewValueEventArgs<Document>(old, value));
            }
        }

        /// <summary>
        /// The file the document is saved to; null for an untitled document.
        /// </summary>
        public string DocumentFilePath { get; set; }

        /// <summary>
        /// The name suggested for an untitled document, such as that of a restored autosave.
        /// </summary>
        public string CustomName { get; set; }

        public bool HasBeenRestored { get; set; }

        /// <summary>
        /// True while the window shows the untitled document it started with and nothing was changed.
        /// </summary>
        public bool IsDefaultDocument
        {
            get { return Document == null || (DocumentFilePath == null && CustomName == null && !Document.HasChanges); }
        }

        public Map SelectedMap
        {
            get { return Document == null ? null : Document.SelectedMap; }
            set
            {
                if (Document != null && value != null)
                    Document.View.SelectedMapId = value.Id;
            }
        }

        /// <summary>
        /// Opens the file. A template opens as a new untitled document; a recovered file is marked as restored.
        /// </summary>
        public DocumentManager OpenDocument(string path, bool isTemplateMode, bool isRecoveryMode)
        {
            Document loaded = Document.LoadDocument(path);
            DocumentFilePath = isTemplateMode ? null : path;
            CustomName = null;
            HasBeenRestored = isRecoveryMode;
            Document = loaded;
            if (!isTemplateMode && !isRecoveryMode)
                AddToRecentFiles(path);
            return this;
        }

        /// <summary>
        /// Opens a document from a stream as a new untitled document.
        /// </summary>
        public void OpenDocument(Stream stream)
        {
            Document loaded = Document.LoadDocument(stream);
            DocumentFilePath = null;
            CustomName = null;
            Document = loaded;
        }

        /// <summary>
        /// Saves the document to the file it came from.
        /// </summary>
        public void SaveDocument()
        {
            SaveDocument(DocumentFilePath, false);
        }

        /// <summary>
        /// Saves the document to the file. A template copy leaves the document's own file, its changed
        /// state and the recent files as they were.
        /// </summary>
        public void SaveDocument(string path, bool isTemplate)
        {
            using (FileStream stream = File.Create(path))
            {
                Document.SaveDocument(stream);
            }
            if (isTemplate)
                return;
            AddToRecentFiles(path);
            Document.SetManualChangesFlag(false);
            DocumentFilePath = path;
            CustomName = null;
            Document.DocumentSourcePath = path;
        }

        /// <summary>
        /// The folder that autosaved copies of unsaved documents are written to.
        /// </summary>
        public static string AutoSaveDirectory
        {
            get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "MineTro", "AutoSave"); }
        }

        /// <summary>
        /// The start of every autosave file's name.
        /// </summary>
        public static string AutoSavePrefix
        {
            get { return "AutoSave_"; }
        }

        /// <summary>
        /// Puts the file first in the recent files, once.
        /// </summary>
        public static void AddToRecentFiles(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;
            Settings.RecentFiles.Remove(path);
            Settings.RecentFiles.Insert(0, path);
            while (Settings.RecentFiles.Count > MaxRecentFiles)
                Settings.RecentFiles.RemoveAt(Settings.RecentFiles.Count - 1);
        }
    }
}
