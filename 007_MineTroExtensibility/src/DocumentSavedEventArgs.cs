/*
 * Carries the document just saved, plus whether that save was automatic.
 */
using MineTro.Extensibility.ObjectModel;
namespace MineTro.Extensibility
{
    public class DocumentSavedEventArgs : DocumentEventArgs
    {
        /// <summary>
        /// Defaults to a user-requested save by passing false.
        /// </summary>
        public DocumentSavedEventArgs(IDocument document)
            : this(document, false)
        {
        }

        public DocumentSavedEventArgs(IDocument document, bool isAutoSave)
            : base(document)
        {
            this.IsAutoSave = isAutoSave;
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public bool IsAutoSave { get; private set; }
    }
}
