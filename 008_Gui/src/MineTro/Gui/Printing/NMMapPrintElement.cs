/*
 * Prints an NMMap over as many pages as its scaled drawing needs, cutting the drawing into tiles
 * the size of the page margins. NMPrintDocument drives it by calling Reset and then MoveMext
 * before each page. PrintPageBackground and PrintPage each call InitLayout to set the clip and
 * transform for the current tile. The first InitLayout creates the NMMapDrawing renderer and
 * computes the tile origins; later calls reuse them and only re-apply the transform. PageLayout
 * holds the options and margins that ApplyPageSettings and the hard-margin helpers exchange with
 * the page settings.
 */
using System;
using MineTro.Data;
using System.Drawing.Printing;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MineTro.GUI.Printing
{
    public class NMMapPrintElement : IPrintElement
    {
        private NMMap _map = null;
        public NMMap Map
        {
            get { return _map; }
            set { _map = value; }
        }
        public PageLayoutInfo PageLayout = new PageLayoutInfo();
        public class PageLayoutInfo
        {
            public bool PrintBackground;
            public bool PrintNoText;
            public bool Landscape;
            public Margins PrintMargins;
        }

        /// <summary>
        /// scale, locations and docUI are filled in by the first InitLayout, and locIndex selects
        /// the tile for the current page.
        /// </summary>
        float scale = 1.0f;
        int locIndex = 0;
        PointF[] locations = null;
        NMMapDrawing docUI;

        public NMMapPrintElement()
        {
        }

        public void Dispose()
        {
            if (docUI != null)
            {
                docUI.Dispose();
            }
        }

        public void Reset()
        {
            // Set to -1 so that the first MoveMext lands on tile 0.
            locIndex = -1;
        }
        public bool MoveMext()
        {
            locIndex++;
            // Before the first layout the tile count is unknown, so the first page is allowed.
            // InitLayout then builds locations, and later calls are bounded by its length.
            if (locations == null)
            {
                return true;
            }
            return locIndex < locations.Length;
        }

        NMMapDrawing CreateDocumentUI()
        {
            return new NMMapDrawing();
        }

        void InitLayout(PrintPageEventArgs e)
        {
            e.Graphics.PageUnit = NMRuntime.PageUnit;

            // MarginBounds is in hundredths of an inch. The factor 72/100 rescales it to 1/72-inch
            // units, so a 100-unit margin becomes 72.
            RectangleF margin = e.MarginBounds;
            RectangleF realMargin = new RectangleF(
                margin.X * 72f / 100,
                margin.Y * 72f / 100,
                margin.Width * 72f / 100,
                margin.Height * 72f / 100);
            e.Graphics.Clip = new Region(realMargin);

            // When the tiles already exist, only the clip and transform are re-applied. This is
            // needed because each print step runs inside its own graphics container, which
            // restores the graphics state when it ends.
            if (locations != null)
            {
                e.Graphics.TranslateTransform(realMargin.X, realMargin.Y);
                e.Graphics.MultiplyTransform(GetTransform());
                return;
            }

            docUI = CreateDocumentUI();
            docUI.CurrentDrawFlag = NMMapDrawing.DrawingFlag.Background | NMMapDrawing.DrawingFlag.Graphics;
            docUI.Map = Map;

            if (PageLayout.PrintNoText)
            {
                docUI.skipText = true;
            }

            Size size = Rectangle.Round(realMargin).Size;

            // ScaleAmount is divided by 100, so 150 gives 1.5. Zero or a negative value falls back
            // to 1.
            scale = Map.ScaleAmount / 100.0f;
            if (scale <= 0)
            {
                scale = 1.0f;
            }
            RectangleF dimension = Map.GetDrawingBoundsForAllGraphics();
            RectangleF scaled = new RectangleF(
                scale * dimension.X,
                scale * dimension.Y,
                scale * dimension.Width,
                scale * dimension.Height);
            
            // Tiles per row and column count from the origin to the scaled right and bottom edges.
            // For example, a right edge of 1000 on a 400-wide margin needs ceil(2.5) = 3 columns.
            // A result of 0 is raised to 1 so that at least one page prints.
            int width = (int)Math.Ceiling(scaled.Right / size.Width);
            int height = (int)Math.Ceiling(scaled.Bottom / size.Height);

            if (width == 0)
            {
                width = 1;
            }
            if (height == 0)
            {
                height = 1;
            }
            // Origins are stored row by row, so pages print left to right and then downward.
            locations = new PointF[width * height];
            int index = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    locations[index].X = x * size.Width;
                    locations[index].Y = y * size.Height;
                    index++;
                }
            }
            e.Graphics.TranslateTransform(realMargin.X, realMargin.Y);
            e.Graphics.MultiplyTransform(GetTransform());
        }

        /// <summary>
        /// Maps a drawing point p to scale * p minus the current tile origin. Because
        /// MultiplyTransform prepends it to the margin translation, the tile's top-left corner
        /// lands on the margin's top-left corner.
        /// </summary>
        Matrix GetTransform()
        {
            return new Matrix(scale, 0, 0, scale,
                -locations[locIndex].X,
                -locations[locIndex].Y
                );
        }

        public void PrintPageBackground(PrintPageEventArgs e)
        {
            // With backgrounds off, this returns before any layout, leaving InitLayout to
            // PrintPage.
            if (PageLayout.PrintBackground == false)
            {
                return;
            }

            InitLayout(e);

            // The background is sized from the map's canvas, or 1x1 when Map is null.
            SizeF size = Map == null ? new SizeF(1.0f, 1.0f) : Map.CanvasSize;

            using (PaintEventArgs pe = new PaintEventArgs(e.Graphics, e.MarginBounds))
            {
                docUI.DrawBackground(pe, Color.White, Size.Ceiling(size));
            }
        }

        public void PrintPage(PrintPageEventArgs e)
        {
            InitLayout(e);

            // Draw receives the full canvas rectangle at the origin. The transform from InitLayout
            // selects which part reaches this page, and the clip trims it to the margin.
            Rectangle rect = new Rectangle(new Point(), Size.Round(Map.CanvasSize));
            using (PaintEventArgs pe = new PaintEventArgs(e.Graphics, rect))
            {
                docUI.Draw(pe, rect);
            }
        }

        public void ApplyPageSettings(PageSettings page)
        {
            // Called from OnQueryPageSettings before each page, pushing this element's orientation
            // and margins into the page settings.
            page.Landscape = PageLayout.Landscape;
            page.Margins = PageLayout.PrintMargins;
        }

        public bool IsPrintingOutsideHardMargin(PageSettings page)
        {
            return NMPrintDocument.IsOutsideHardMargin(page, PageLayout.Landscape, PageLayout.PrintMargins);
        }
        /// <summary>
        /// Replaces the stored margins with margins that are, on each side, no smaller than the
        /// printer's hard margin.
        /// </summary>
        public void CropMarginByHardMargin(PageSettings page)
        {
            PageLayout.PrintMargins = NMPrintDocument.CropToHardMargin(page, PageLayout.Landscape, PageLayout.PrintMargins);
        }
    }
}
