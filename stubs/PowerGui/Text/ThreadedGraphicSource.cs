// Stand-in for PowerGui.Text (not served by any registry): a measuring Graphics for each thread.
using System.Drawing;

namespace PowerGui.Text
{
	public class ThreadedGraphicSource
	{
		readonly System.Threading.ThreadLocal<Graphics> _graphics = new System.Threading.ThreadLocal<Graphics>(
			() => System.Drawing.Graphics.FromImage(new Bitmap(1, 1)));

		public GraphicsUnit PageUnit { get; set; } = GraphicsUnit.Display;

		public Graphics Graphics
		{
			get
			{
				Graphics graphics = _graphics.Value;
				graphics.PageUnit = PageUnit;
				return graphics;
			}
		}
	}
}
