// Stand-in for PowerGui.Text (not served by any registry): how a text view lays out, paints and
// hit-tests its document, so that a view can take another layout than the plain one.
using System;
using System.Drawing;

namespace PowerGui.Text
{
	public interface IDocumentUI : IDisposable
	{
		Document Document { get; set; }

		SizeF DocumentSize { get; }

		/// <summary>The width that lines wrap at.</summary>
		float LineWidth { get; set; }

		/// <summary>Raised when the layout changes, with the area to paint again.</summary>
		event EventHandler<DocumentUIEventArgs> DocumentChanged;

		float Paint(PaintUIEventArg e);

		/// <summary>The character offset nearest a point.</summary>
		int HitTest(PointF location);

		/// <summary>The bounds of the character at offset and of its line.</summary>
		void GetNextChar(int offset, out RectangleF tightBounds, out RectangleF lineBounds);

		/// <summary>The offset one step from offset, forward or back.</summary>
		int NextOffset(int offset, bool forward, ScriptMove move);

		/// <summary>The offset one row above offset.</summary>
		int LineUp(int offset);
	}
}
