using System.Drawing;
using System.Drawing.Drawing2D;
using MineTro.Data;

namespace MineTro.Utils.Drawing
{
    /// <summary>
    /// Paints the parts of a map that are not graphics: the background and the show/hide sign of a branch.
    /// </summary>
    public static class Drawing
    {
        /// <summary>
        /// Fills the canvas with the background colour (made opaque over white), then draws the
        /// background image around origin: once (ImageBackground), or tiled from its centre or corner.
        /// </summary>
        public static void DrawBackground(Graphics g, System.Drawing.Color back, SizeF canvas, NMBackgroundSettings settings, PointF origin)
        {
            int alpha = back.A;
            back = System.Drawing.Color.FromArgb(((255 - alpha) * 255 + alpha * back.R) / 255,
                ((255 - alpha) * 255 + alpha * back.G) / 255, ((255 - alpha) * 255 + alpha * back.B) / 255);
            RectangleF rc = new RectangleF(PointF.Empty, canvas + new SizeF(1, 1));
            using (Brush brush = new SolidBrush(back))
                g.FillRectangle(brush, rc);

            System.Drawing.Image img = settings.GetDrawingImage();
            if (img == null)
                return;
            PointF offset = settings.ImageOffset;
            if (settings.ImageTileMode == ImageTileMode.ImageBackground)
            {
                GraphicsState state = g.Save();
                g.IntersectClip(rc);
                g.DrawImage(img, new RectangleF(origin.X - img.Width / 2f + offset.X, origin.Y - img.Height / 2f + offset.Y, img.Width, img.Height));
                g.Restore(state);
                return;
            }
            using (TextureBrush brush = new TextureBrush(img))
            {
                if (settings.ImageTileMode == ImageTileMode.InCenterTile)
                    origin += new SizeF(img.Width / 2f, img.Height / 2f);
                brush.TranslateTransform(origin.X + offset.X, origin.Y + offset.Y);
                g.FillRectangle(brush, rc);
            }
        }

        /// <summary>
        /// A round sign in bounds: a plus when the branch's children are hidden, else a minus.
        /// </summary>
        public static void DrawBranchShowHideSymbol(Graphics g, RectangleF bounds, bool hidden)
        {
            SmoothingMode mode = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.FillEllipse(Brushes.White, bounds);
            using (Pen pen = new Pen(System.Drawing.Color.DimGray, bounds.Width / 10))
            {
                g.DrawEllipse(pen, bounds);
                float cx = bounds.X + bounds.Width / 2, cy = bounds.Y + bounds.Height / 2, r = bounds.Width / 4;
                g.DrawLine(pen, cx - r, cy, cx + r, cy);
                if (hidden)
                    g.DrawLine(pen, cx, cy - r, cx, cy + r);
            }
            g.SmoothingMode = mode;
        }
    }
}
