/*
 * Draws two half-transparent lines of text around the centre of area, rotated 45 degrees
 * counterclockwise and enlarged 2.5 times: the MsgStr.Unlicensed message above and a line built
 * from Distributor.Instance.PurchaseUrl below.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using MineTro.Common;
using MineTro.Data;
using MineTro.Utils;

namespace MineTro.GUI
{
	public class Watermark
	{
		public static void Draw(Graphics g, RectangleF area)
		{
			String warning = MsgStr.Unlicensed;
			String address = String.Format(MsgStr.VisitMineTroToPurchase, Distributor.Instance.PurchaseUrl);

			// The caller's transform is cloned and restored in finally, so later drawing on g
			// keeps its own coordinates.
			Matrix oldMatrix = g.Transform.Clone();
			try
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				PointF center = new PointF(area.X + area.Width / 2, area.Y + area.Height / 2);
				g.TranslateTransform(center.X, center.Y);
				g.RotateTransform(-45);
				g.ScaleTransform(2.5f, 2.5f);

				using (Font fnt = new Font(FontFamily.GenericSansSerif, 18, FontStyle.Bold))
				{
					using (Brush brush = new SolidBrush(Color.FromArgb(128, Color.Blue)))
					{
						SizeF sz = g.MeasureString(warning, fnt);
						// A y of minus the height puts the warning's bottom on the centre, while
						// the address starts one of its own line heights below it.
						g.DrawString(warning, fnt, brush, -sz.Width / 2, -sz.Height);
					}
				}
				using (Font fnt = new Font(FontFamily.GenericSansSerif, 12))
				{
					using (Brush brush = new SolidBrush(Color.FromArgb(128, Color.Black)))
					{
						SizeF sz = g.MeasureString(address, fnt);
						g.DrawString(address, fnt, brush, -sz.Width / 2, sz.Height);
					}
				}
			}
			finally
			{
				g.Transform = oldMatrix;
			}
		}
	}
}
