// Stand-in for PowerGui.Utils (not served by any registry): a Graphics to measure text with,
// released on Dispose.
using System;
using System.Drawing;

namespace PowerGui.Utils
{
	public class ScreenGraphics : IDisposable
	{
		readonly Bitmap _bitmap = new Bitmap(1, 1);

		public ScreenGraphics()
		{
			Graphics = Graphics.FromImage(_bitmap);
		}

		public Graphics Graphics { get; private set; }

		public void Dispose()
		{
			Graphics.Dispose();
			_bitmap.Dispose();
		}
	}
}
