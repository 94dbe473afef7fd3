// Stand-in for PowerGui.Text (not served by any registry): what a document view paints on: the
// graphics, the area to paint, the selection with its back colour, and whether it prints (and so
// paints whole lines only).
using System.Drawing;

namespace PowerGui.Text
{
	public class PaintUIEventArg
	{
		public PaintUIEventArg(Graphics graphics, RectangleF rectangle)
		{
			Graphics = graphics;
			Rectangle = rectangle;
		}

		public Graphics Graphics { get; private set; }

		public RectangleF Rectangle { get; private set; }

		public FontQuality FontQuality { get; set; }

		public int SelectionStart { get; set; }

		public int SelectionEnd { get; set; }

		public Color SelectionBack { get; set; }

		public bool Printing { get; set; }

		/// <summary>Paints only the lines that fit whole in Rectangle.</summary>
		public bool WholeLine { get; set; }
	}
}
