// Stand-in for PowerGui.Utils (not served by any registry): screen facts for laying out views; the
// screen's resolution in dots per inch, read once from a screen-compatible graphics.
using System.Drawing;

namespace PowerGui.Utils
{
	public static class GuiUtility
	{
		static Size _screenDpi;

		public static Size ScreenDpi
		{
			get
			{
				if (_screenDpi.IsEmpty)
					using (ScreenGraphics screen = new ScreenGraphics())
						_screenDpi = new Size((int)screen.Graphics.DpiX, (int)screen.Graphics.DpiY);
				return _screenDpi;
			}
		}
	}
}
