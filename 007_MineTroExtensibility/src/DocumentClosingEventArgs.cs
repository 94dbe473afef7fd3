/*
 * Carries the document about to be closed; a handler sets Cancel to keep it open.
 */
using MineTro.Extensibility.ObjectModel;
namespace MineTro.Extensibility
{
    public class DocumentClosingEventArgs : DocumentCancelEventArgs
    {
        public DocumentClosingEventArgs(IDocument document)
            : base(document)
        {
        }
    }
}
