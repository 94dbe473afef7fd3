// Stand-in for PowerGui.Text (not served by any registry): raised when a document's text or styles change.
using System;

namespace PowerGui.Text
{
	public class DocumentEventArgs : EventArgs
	{
		public DocumentEventArgs(Document document)
		{
			Document = document;
		}

		public Document Document { get; private set; }
	}
}
