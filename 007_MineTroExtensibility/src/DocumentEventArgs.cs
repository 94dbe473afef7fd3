/*
 * Carries the document an application context event is about.
 */
using System;
using MineTro.Extensibility.ObjectModel;
namespace MineTro.Extensibility
{
    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(IDocument document)
        {
            this.Document = document;
        }

        public IDocument Document { get; private set; }
    }
}
