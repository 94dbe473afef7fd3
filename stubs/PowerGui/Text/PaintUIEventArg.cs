// Stand-in for PowerGui.Text (not served by any registry): what a document view paints on.
using System.Drawing;

namespace PowerGui.Text
{
	public class PaintUIEventArg
	{
		public PaintUIEventArg(Graphics graphics, RectangleF clipRectangle)
		{
			Graphics = graphics;
			ClipRectangle = clipRectangle;
		}

		public Graphics Graphics { get; private set; }

		public RectangleF ClipRectangle { get; private set; }

		public FontQuality FontQuality { get; set; }
	}
}
