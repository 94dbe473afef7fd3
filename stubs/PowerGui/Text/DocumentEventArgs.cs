// Stand-in for PowerGui.Text (not served by any registry): raised when a document's text or styles
// change, with the lines changed: from LineStart to LineEndBefore before the change, and to
// LineEndAfter after it.
using System;

namespace PowerGui.Text
{
	public class DocumentEventArgs : EventArgs
	{
		public DocumentEventArgs(Document document, int lineStart, int lineEndBefore, int lineEndAfter)
		{
			Document = document;
			LineStart = lineStart;
			LineEndBefore = lineEndBefore;
			LineEndAfter = lineEndAfter;
		}

		public Document Document { get; private set; }

		public int LineStart { get; private set; }

		public int LineEndBefore { get; private set; }

		public int LineEndAfter { get; private set; }
	}
}
