/*
 * Carries the document about to be saved, plus whether the save is automatic.
 */
using MineTro.Extensibility.ObjectModel;
namespace MineTro.Extensibility
{
    public class DocumentSavingEventArgs : DocumentCancelEventArgs
    {
        /// <summary>
        /// Treats the save as user-requested by chaining with isAutoSave false.
        /// </summary>
        public DocumentSavingEventArgs(IDocument document)
            : this(document, false)
        {
        }

        public DocumentSavingEventArgs(IDocument document, bool isAutoSave)
            : base(document)
        {
            this.IsAutoSave = isAutoSave;
        }

        public bool IsAutoSave { get; private set; }
    }
}
