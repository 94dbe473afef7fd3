// Stand-in for PowerGui.Text (not served by any registry): a document UI's change, with the
// document's change behind it and the area of the view to paint again.
using System;
using System.Drawing;

namespace PowerGui.Text
{
	public class DocumentUIEventArgs : EventArgs
	{
		public DocumentUIEventArgs(DocumentEventArgs documentEventArgs, RectangleF invalidRectangle)
		{
			DocumentEventArgs = documentEventArgs;
			InvalidRectangle = invalidRectangle;
		}

		public DocumentEventArgs DocumentEventArgs { get; private set; }

		public RectangleF InvalidRectangle { get; private set; }
	}
}
