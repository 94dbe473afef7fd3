/*
 * Renders an NMMap, or a rectangular part of it, into a Bitmap at a chosen resolution. All
 * ToBitmap overloads fill in defaults and end in the four-argument version. The defaults are the
 * bounds of all graphics, background on, and 96 dpi. That version sizes the bitmap from the clip
 * and dpi, and draws through a buffered graphics context with an NMMapDrawing. It then renders the
 * buffer into the bitmap. NamedImageData is a separate serializable pair of a file name and its
 * bytes.
 */
using System;
using System.Drawing;
using System.IO;
using MineTro.Data;
using MineTro.GUI;
using MineTro.Utils.Logging;

namespace MineTro.GUI
{
    /// <summary>
    /// Image processing utility
    /// </summary>
    public class Map2Image
    {
        /// <summary>
        /// Parse Map into image
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        public static Bitmap ToBitmap(NMMap map)
        {
            return ToBitmap(map, true, 96);
        }
        public static Bitmap ToBitmap(NMMap map, bool drawBackground)
        {
            // Uses the bounds of all graphics in the map as the clip.
            return ToBitmap(map, map.GetDrawingBoundsForAllGraphics(), drawBackground, 96);
        }
        public static Bitmap ToBitmap(NMMap map, Rectangle clip)
        {
            // The integer Rectangle converts implicitly to RectangleF for the full overload.
            return ToBitmap(map, clip, true, 96);
        }

        public static Bitmap ToBitmap(NMMap map, float dpi)
        {
            return ToBitmap(map, true, dpi);
        }
        public static Bitmap ToBitmap(NMMap map, bool drawBackground, float dpi)
        {
            return ToBitmap(map, map.GetDrawingBoundsForAllGraphics(), drawBackground, dpi);
        }
        /// <summary>
        /// Parse Map into image, with given image resolution
        /// or DPI - dot per inch
        /// </summary>
        public static Bitmap ToBitmap(NMMap map, RectangleF clip, float dpi)
        {
            return ToBitmap(map, clip, true, dpi);
        }
        public static Bitmap ToBitmap(NMMap map, RectangleF clip, bool drawBackground)
        {
            return ToBitmap(map, clip, drawBackground, 96);
        }
        public static Bitmap ToBitmap(NMMap map, RectangleF clipf, bool drawBackground, float dpi)
        {
            if (map == null)
            {
                // A null map raises ArgumentException here rather than failing later inside the
                // drawing code.
                throw new ArgumentException("map was null");
            }

            // The clip is in NMRuntime.PageUnit, the unit the Graphics objects below are set to.
            // Its size is converted to pixels at the requested dpi and rounded to whole pixels.
            Size size = Rectangle.Round(PowerGui.Utils.DpiConverter.ToPixel(NMRuntime.PageUnit, new SizeF(dpi, dpi), clipf)).Size;
            if (size.Width <= 0 || size.Height <= 0)
            {
                // An empty or inverted clip yields a 1x1 bitmap instead of passing a zero size to
                // the Bitmap constructor, which would throw.
                return new Bitmap(1, 1);
            }

            // Each side is capped on its own. The drawing scale below does not change, so an
            // oversized image keeps only its top-left 16000 pixels on that side rather than being
            // scaled down.
            if (size.Width > 16000 || size.Height > 16000)
            {
                Logger.Shared.Log(LogSeverity.Warning, "Image too big shrinked to max 16000x16000", size);
                if (size.Width > 16000) size.Width = 16000;
                if (size.Height > 16000) size.Height = 16000;
            }

            var image = new Bitmap(size.Width, size.Height);
            // Stamps the dpi on the bitmap; PdfExport divides the pixel size by this resolution to
            // get the page size in inches.
            image.SetResolution(dpi, dpi);
            using (var graph = Graphics.FromImage(image))
            {
                graph.PageUnit = NMRuntime.PageUnit;                
                using (var context = new BufferedGraphicsContext())
                {
                    // Drawing goes into this buffer; nothing reaches the bitmap until
                    // buffer.Render() runs inside these using blocks.
                    using (var buffer = context.Allocate(graph, new Rectangle(0, 0, size.Width, size.Height)))
                    {
                        using (var mapd = new NMMapDrawing())
                        {
                            #region setting the drawing
                            // Map graphics are always drawn; the background flag is added only
                            // when asked for.
                            mapd.CurrentDrawFlag = NMMapDrawing.DrawingFlag.Graphics;
                            if (drawBackground)
                            {
                                mapd.CurrentDrawFlag |= NMMapDrawing.DrawingFlag.Background;
                            }
                            mapd.Map = map;
                            // Scales from the buffer's own DPI to the requested dpi, so page-unit
                            // coordinates map to the pixel count computed above. When the two are
                            // equal the factor is 1.
                            buffer.Graphics.ScaleTransform(dpi / buffer.Graphics.DpiX, dpi / buffer.Graphics.DpiY);
                            // because we scale the coordinate, u have to specify the coordinate again
                            buffer.Graphics.PageUnit = NMRuntime.PageUnit;
                            // Moves the clip's top-left corner to the bitmap origin. For example,
                            // a clip starting at (50, 20) in page units is drawn at pixel (0, 0).
                            buffer.Graphics.TranslateTransform(-clipf.X, -clipf.Y);

                            // Rounds outward, so the integer paint clip covers the whole float
                            // clip.
                            Rectangle clip = Rectangle.Ceiling(clipf);
                            var e = new System.Windows.Forms.PaintEventArgs(buffer.Graphics, clip);
                            using (e)
                            {
                                // Both branches start from white: the background is drawn over the
                                // canvas size with white as its color, or the buffer is simply
                                // cleared to white. The result is never transparent.
                                if (drawBackground)
                                {
                                    mapd.DrawBackground(e, Color.White, Size.Ceiling(map.CanvasSize));
                                }
                                else
                                {
                                    e.Graphics.Clear(Color.White);
                                }
                                mapd.Draw(e, clip);
                            }
                            
                            #endregion
                            // Copies the buffered drawing onto the bitmap's Graphics; without it
                            // the returned image would stay blank.
                            buffer.Render();
                        }
                    }
                }
            }

            return image;
        }
    }

    /// <summary>
    /// Seriablize Image Data
    /// </summary>
    [Serializable]
    public class NamedImageData
    {
        /// <summary>
        /// Both fields are fixed at construction.
        /// </summary>
        public readonly string Filename;
        public readonly byte[] Data;

        public NamedImageData(string file, byte[] data)
        {
            Filename = file;
            Data = data;
        }

        public string Extension
        {
            get
            {
                // Path.HasExtension is false when the name has no dot or ends with one. For
                // example, "photo.png" gives "png" and "photo" gives "".
                return (Path.HasExtension(Filename))
                    ? Path.GetExtension(Filename).Substring(1) //remove first .
                    : "";
            }
        }

    }
}
