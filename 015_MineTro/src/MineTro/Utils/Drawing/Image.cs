using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MineTro.Utils.Drawing
{
    /// <summary>
    /// Image processing on System.Drawing images.
    /// </summary>
    public static class Image
    {
        /// <summary>
        /// Makes the image as transparent as the mask is light: white hides a pixel, black keeps it.
        /// </summary>
        public static void ApplyAlphaMask(Bitmap image, Bitmap mask)
        {
            byte[] pixels = ReadPixels(image), maskPixels = ReadPixels(mask);
            for (int i = 0; i + 3 < pixels.Length && i + 3 < maskPixels.Length; i += 4)
                pixels[i + 3] = (byte)(pixels[i + 3] * (255 - maskPixels[i + 2]) / 255);
            WritePixels(image, pixels);
        }

        /// <summary>
        /// Paints every pixel in the colour, keeping its transparency, as for a shadow.
        /// </summary>
        public static void FillWithColor(this Bitmap bitmap, System.Drawing.Color color)
        {
            byte[] pixels = ReadPixels(bitmap);
            for (int i = 0; i + 3 < pixels.Length; i += 4)
            {
                pixels[i] = color.B;
                pixels[i + 1] = color.G;
                pixels[i + 2] = color.R;
            }
            WritePixels(bitmap, pixels);
        }

        /// <summary>
        /// The average colour of the pixels that the filter accepts (given their blue, green, red
        /// and alpha bytes), and the share of the image they cover.
        /// </summary>
        public static System.Drawing.Color GetAverageColor(System.Drawing.Image image, Func<byte[], bool> filter, out float coverage)
        {
            using (var bitmap = new Bitmap(image))
            {
                byte[] pixels = ReadPixels(bitmap);
                long r = 0, g = 0, b = 0, count = 0;
                var pixel = new byte[4];
                for (int i = 0; i + 3 < pixels.Length; i += 4)
                {
                    Array.Copy(pixels, i, pixel, 0, 4);
                    if (!filter(pixel))
                        continue;
                    b += pixel[0];
                    g += pixel[1];
                    r += pixel[2];
                    count++;
                }
                long total = pixels.Length / 4;
                coverage = total == 0 ? 0 : (float)count / total;
                return count == 0 ? System.Drawing.Color.Transparent : System.Drawing.Color.FromArgb((int)(r / count), (int)(g / count), (int)(b / count));
            }
        }

        public static System.Drawing.Image GetTranslucent(this System.Drawing.Image image, float opacity)
        {
            return Draw(image, new ColorMatrix { Matrix33 = opacity });
        }

        public static System.Drawing.Image GetGrayScaleImage(System.Drawing.Image image)
        {
            return Draw(image, new ColorMatrix(new[]
            {
                new[] { 0.299f, 0.299f, 0.299f, 0, 0 },
                new[] { 0.587f, 0.587f, 0.587f, 0, 0 },
                new[] { 0.114f, 0.114f, 0.114f, 0, 0 },
                new float[] { 0, 0, 0, 1, 0 },
                new float[] { 0, 0, 0, 0, 1 }
            }));
        }

        /// <summary>
        /// The lower part of the image, of the given share of its height, upside down and fading
        /// from the starting alpha to transparent.
        /// </summary>
        public static System.Drawing.Image CreateReflectionImage(System.Drawing.Image image, float relativeHeight, int startAlpha)
        {
            int height = Math.Max(1, (int)(image.Height * relativeHeight));
            var reflection = new Bitmap(image.Width, height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(reflection))
            {
                g.DrawImage(image, new Rectangle(0, height, image.Width, -height), new Rectangle(0, image.Height - height, image.Width, height), GraphicsUnit.Pixel);
                using (var mask = new Bitmap(image.Width, height))
                {
                    using (var mg = Graphics.FromImage(mask))
                    using (var brush = new LinearGradientBrush(new Rectangle(0, 0, image.Width, height), System.Drawing.Color.FromArgb(255 - startAlpha, 255 - startAlpha, 255 - startAlpha), System.Drawing.Color.White, LinearGradientMode.Vertical))
                        mg.FillRectangle(brush, 0, 0, image.Width, height);
                    ApplyAlphaMask(reflection, mask);
                }
            }
            return reflection;
        }

        /// <summary>
        /// Makes a bitmap of a device independent bitmap (a BITMAPINFO followed by its pixels), as the clipboard holds it.
        /// </summary>
        public static Bitmap CreateBitmapFromDib(Stream dib)
        {
            var info = new MemoryStream();
            dib.CopyTo(info);
            byte[] data = info.ToArray();
            int headerSize = BitConverter.ToInt32(data, 0);
            int bitCount = BitConverter.ToInt16(data, 14);
            int compression = BitConverter.ToInt32(data, 16);
            int colorsUsed = BitConverter.ToInt32(data, 32);
            int palette = (colorsUsed != 0 ? colorsUsed : bitCount <= 8 ? 1 << bitCount : 0) * 4;
            int masks = headerSize == 40 && compression == 3 ? 12 : 0;
            var file = new MemoryStream();
            var writer = new BinaryWriter(file);
            writer.Write((ushort)0x4D42);
            writer.Write(14 + data.Length);
            writer.Write(0);
            writer.Write(14 + headerSize + masks + palette);
            writer.Write(data);
            file.Position = 0;
            using (var bitmap = new Bitmap(file))
                return new Bitmap(bitmap);
        }

        /// <summary>
        /// Draws the image into the bounds as a picture box in the given mode would show it.
        /// </summary>
        public static void DrawSizedImage(Graphics g, System.Drawing.Image image, RectangleF bounds, PictureBoxSizeMode mode)
        {
            RectangleF target;
            switch (mode)
            {
                case PictureBoxSizeMode.StretchImage:
                    target = bounds;
                    break;
                case PictureBoxSizeMode.CenterImage:
                    target = new RectangleF(bounds.X + (bounds.Width - image.Width) / 2, bounds.Y + (bounds.Height - image.Height) / 2, image.Width, image.Height);
                    break;
                case PictureBoxSizeMode.Zoom:
                    float scale = Math.Min(bounds.Width / image.Width, bounds.Height / image.Height);
                    float w = image.Width * scale, h = image.Height * scale;
                    target = new RectangleF(bounds.X + (bounds.Width - w) / 2, bounds.Y + (bounds.Height - h) / 2, w, h);
                    break;
                default:
                    target = new RectangleF(bounds.Location, image.Size);
                    break;
            }
            g.DrawImage(image, target);
        }

        private static System.Drawing.Image Draw(System.Drawing.Image image, ColorMatrix matrix)
        {
            var result = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(result))
            using (var attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(matrix);
                g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
            return result;
        }

        private static byte[] ReadPixels(Bitmap bitmap)
        {
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var pixels = new byte[data.Stride * data.Height];
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                return pixels;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        private static void WritePixels(Bitmap bitmap, byte[] pixels)
        {
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                Marshal.Copy(pixels, 0, data.Scan0, Math.Min(pixels.Length, data.Stride * data.Height));
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}
