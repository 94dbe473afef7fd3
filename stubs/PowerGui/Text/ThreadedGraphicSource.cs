// Stand-in for PowerGui.Text (not served by any registry): a measuring Graphics for each thread.
using System.Drawing;

namespace PowerGui.Text
{
	public class ThreadedGraphicSource
	{
		readonly System.Threading.ThreadLocal<Graphics> _graphics;

		public ThreadedGraphicSource()
		{
			_graphics = new System.Threading.ThreadLocal<Graphics>(() => System.Drawing.Graphics.FromImage(new Bitmap(1, 1)));
		}

		/// <summary>Measures with the given graphics, on every thread, in its own unit.</summary>
		public ThreadedGraphicSource(Graphics graphics)
		{
			_graphics = new System.Threading.ThreadLocal<Graphics>(() => graphics);
			PageUnit = graphics.PageUnit;
		}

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
