/*
 * Lets a user pick a file to import into a mind-map document, or a target file for exporting one
 * map, and hands the path to format-specific loading or saving. Loading goes from LoadFile() to
 * the LoadFile(string) overload, then clears undo history and the modified flag so the result
 * opens clean. Saving goes through the save dialog, then ShowOptionDialog, then SaveFile. Both
 * paths log exceptions instead of throwing them. PartLoaded and LoadingCompleted let readers
 * report progress through OnLoaded and OnFinished.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using MineTro.Data;
using MineTro.Utils.Logging;

namespace MineTro.GUI.ImportExports
{
    public partial class NMReader : IDisposable
    {
        /// <summary>
        /// The default returns OK, so Save goes on to SaveFile when a subclass shows no options.
        /// </summary>
        public virtual DialogResult ShowOptionDialog(NMMap map)
        {
            return DialogResult.OK;
        }

        ~NMReader()
        {
            Dispose(false);
        }

        private bool isDisposed;

        /// <summary>
        /// The isDisposed flag makes repeated calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }
            isDisposed = true;

            // Dropping the handler lists releases this object's references to subscribers, so
            // later OnLoaded or OnFinished calls notify no one.
            _loaded = null;
            _finished = null;

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {

        }

        /// <summary>
        /// Returns null when the dialog is cancelled or the load throws. In both cases nothing is
        /// shown to the user, and a failure only leaves an entry in the shared log.
        /// </summary>
        public NMMapsDoc LoadFile()
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.RestoreDirectory = true;
                dlg.Filter = OpenFileFilter;
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return null;
                }
                NMMapsDoc doc = null;
                try
                {
                    doc = LoadFile(dlg.FileName);
                }
                catch(Exception ex)
                {
                    Logger.Shared.Log(LogSeverity.Error, "could not load file", dlg.FileName, ex);
                    return null;
                }
                // disable the undo for the loaded file
                if (doc != null)
                {
                    ClearUndos(doc);
                }
                return doc;
            }
        }

        /// <summary>
        /// Reads a document of this program's own format; readers of other formats override it.
        /// </summary>
        public virtual NMMapsDoc LoadFile(string filename)
        {
            return new NMDocumentImport().ImportDocument(filename);
        }

        public virtual String OpenFileFilter
        {
            get
            {
                // A single description and pattern pair that matches every file; Save also uses
                // this filter.
                return "*.*|*.*";
            }
        }

        public virtual String TitleSaveDialog
        {
            get { return null; }
        }

        private EventHandler<ImportEventArgs> _loaded;
        public event EventHandler<ImportEventArgs> PartLoaded
        {
            // Synchronized accessors lock on the instance while the handler list is combined or
            // removed.
            [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate"),
             MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._loaded += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._loaded -= value;
            }
        }
        
        private EventHandler _finished;
        public event EventHandler LoadingCompleted
        {
            [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate"),
             MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._finished += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._finished -= value;
            }
        }

        protected void OnLoaded(String part)
        {
            if (_loaded == null)
            {
                return;
            }
            _loaded(this, new ImportEventArgs(part));
        }

        protected void OnFinished()
        {
            if (_finished != null)
            {
                _finished(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The map is returned already inside a new one-map document, so callers reach that
        /// document only through the map.
        /// </summary>
        protected static NMMap CreateMap()
        {
            var doc = new NMMapsDoc();
            var map = new NMMap();
            doc.Maps.Add(map);
            return map;
        }

        protected static void ClearUndos(NMMap map)
        {
            if (map == null)
            {
                throw new ArgumentNullException("map");
            }
            // The document overload throws ArgumentNullException if map.Document is null.
            ClearUndos(map.Document);
        }

        protected static void ClearUndos(NMMapsDoc doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }
            doc.IsDirty = false;
            doc.UndoManager.Clear();
        }

        public void Save(NMMap map)
        {
            if (map == null)
            {
                throw new ArgumentNullException();
            }
            using (var dlg = new SaveFileDialog())
            {
                dlg.RestoreDirectory = true;
                dlg.Filter = OpenFileFilter;
                // A null title keeps the dialog's default caption.
                if (TitleSaveDialog != null)
                {
                    dlg.Title = TitleSaveDialog;
                }
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                // The options dialog runs only after a file is chosen, and cancelling either
                // dialog returns without writing anything.
                if (ShowOptionDialog(map) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    SaveFile(map, dlg.FileName);
                }
                catch (Exception ex)
                {
                    Logger.Shared.Log(LogSeverity.Error, "could not save file", dlg.FileName, ex);
                }
            }
        }

        /// <summary>
        /// The base version writes nothing.
        /// </summary>
        protected virtual void SaveFile(NMMap map, String filename)
        {
        }
    }
}
