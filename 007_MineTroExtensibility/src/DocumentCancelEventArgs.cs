/*
 * Carries a document about to be acted on; a handler sets Cancel to stop the action.
 */
using MineTro.Extensibility.ObjectModel;
namespace MineTro.Extensibility
{
    public class DocumentCancelEventArgs : DocumentEventArgs
    {
        public DocumentCancelEventArgs(IDocument document)
            : base(document)
        {
        }

        public bool Cancel { get; set; }
    }
}
