// Stand-in for PowerGui.Utils (not served by any registry): converts lengths between graphics units and
// device pixels at a resolution. GraphicsUnit.Display is a hundredth of an inch on a printer and a
// pixel on a screen; the printer flag says which.
using System.Drawing;

namespace PowerGui.Utils
{
	public static class DpiConverter
	{
		static SizeF? screenDpi;

		public static SizeF ScreenDPI
		{
			get
			{
				if (screenDpi == null)
					using (ScreenGraphics g = new ScreenGraphics())
						screenDpi = new SizeF(g.Graphics.DpiX, g.Graphics.DpiY);
				return screenDpi.Value;
			}
		}

		static float UnitsPerInch(GraphicsUnit unit, float dpi, bool printer)
		{
			switch (unit)
			{
				case GraphicsUnit.Display: return printer ? 100f : dpi;
				case GraphicsUnit.Point: return 72f;
				case GraphicsUnit.Inch: return 1f;
				case GraphicsUnit.Document: return 300f;
				case GraphicsUnit.Millimeter: return 25.4f;
				default: return dpi;
			}
		}

		public static float ToPixel(GraphicsUnit unit, float dpi, bool printer, float value)
		{
			return value * dpi / UnitsPerInch(unit, dpi, printer);
		}

		public static float ToUnit(GraphicsUnit unit, float dpi, bool printer, float pixels)
		{
			return pixels * UnitsPerInch(unit, dpi, printer) / dpi;
		}

		public static SizeF ToPixel(GraphicsUnit unit, SizeF dpi, bool printer, SizeF value)
		{
			return new SizeF(ToPixel(unit, dpi.Width, printer, value.Width), ToPixel(unit, dpi.Height, printer, value.Height));
		}

		public static SizeF ToUnit(GraphicsUnit unit, SizeF dpi, SizeF pixels)
		{
			return new SizeF(ToUnit(unit, dpi.Width, false, pixels.Width), ToUnit(unit, dpi.Height, false, pixels.Height));
		}

		public static RectangleF ToPixel(GraphicsUnit unit, SizeF dpi, RectangleF value)
		{
			return new RectangleF(ToPixel(unit, dpi.Width, false, value.X), ToPixel(unit, dpi.Height, false, value.Y),
				ToPixel(unit, dpi.Width, false, value.Width), ToPixel(unit, dpi.Height, false, value.Height));
		}
	}
}
