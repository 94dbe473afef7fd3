using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Text;
using MineTro.Utils;
using MineTro.Utils.Logging;
using System.Windows.Forms;
using MineTro.Data;

namespace MineTro.Data.Utils
{
	public class ImageUtil
	{
		/// <summary>
		/// Gets the image's byte array.
		/// If the image is bitmap, the data is converted to PNG.
		/// </summary>
		/// <param name="image">the image</param>
		/// <returns>the image data</returns>
		public static byte[] GetData(Image img)
		{
			if (img == null)
				return null;

			MemoryStream ms = new MemoryStream();
			try
			{
				if (img.RawFormat.Equals(ImageFormat.MemoryBmp))
					img.Save(ms, ImageFormat.Png);
				else
					img.Save(ms, img.RawFormat);
			}
			catch
			{
				// propably unknown format?
				img.Save(ms, ImageFormat.Png);
			}

			return ms.ToArray();
		}



		/// <summary>
		/// Converts the data in an image.
		/// </summary>
		/// <param name="data">raw image data</param>
		/// <returns>a bitmap image or null if data can't converted</returns>
		public static Bitmap GetImage(byte[] buf)
		{
			if (buf == null)
				return null;

			return GetImage(new MemoryStream(buf));
		}

		/// <summary>
		/// Converts data in an image.
		///</summary>
		/// <param name="filename">The filename of image data</param>
		/// <returns>a bitmap image or null if data can't converted</returns>
		public static Bitmap GetImage(string filename)
		{
			if (string.IsNullOrEmpty(filename) ||
				!File.Exists(filename))
				return null;

			return GetImage(File.ReadAllBytes(filename));
		}

		public static Bitmap GetImage(Stream stream)
		{
			if (stream == null)
				return null;

			Exception e = null;

			try
			{
				Bitmap source = new Bitmap(stream);
				Bitmap converted = To32bppArgb(source);
				if (converted != source)
					source.Dispose();
				return converted;
			}
			catch (ArgumentException ae)
			{
				e = ae;
			}
			catch (IOException ioe)
			{
				e = ioe;
			}

			Logger.Shared.Log(LogSeverity.Warning, "unsupported image", e);

			return null;
		}
		
		/// <summary>
		/// Converts a bitmap with any pixel format to a Bitmap
		/// with a 32 bits, a-r-g-b pixel format
		/// </summary>
		/// <param name="bmp">input image</param>
		/// <returns>32bitsARGB formatted image</returns>
		public static Bitmap To32bppArgb(Bitmap bmp)
		{
			if (bmp == null)
				return null;

			// well, wasn't worth the trouble...
			if (bmp.PixelFormat == PixelFormat.Format32bppArgb)
				return bmp;

			Bitmap result;
			result = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format32bppArgb);
			
			using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(result))
			{
				graphics.DrawImage(bmp,
					new Rectangle(0, 0, bmp.Width, bmp.Height));
			}

			return result;
		}

		public static string ImageFilter
		{
			get
			{
				return MsgStr.ImageFiles + "|" +
				       "*.gif;*.jpg;*.jpeg;*.bmp;*.png;*.tif;*.tiff";
			}
		}
		
		/// <summary>
		/// Checks whether this file is an image
		/// </summary>
		/// <param name="filename">the filename</param>
		/// <returns>True, if image, false otherwise</returns>
		public static bool IsImage(string filename)
		{
			if (filename == null)
				return false;
			
			if (!Path.HasExtension(filename))
				return false;
			
			switch (Path.GetExtension(filename).Substring(1).ToLower())
			{
				case "png":
				case "tif":
				case "tiff":
				case "jpg":
				case "jpeg":
				case "gif":
				case "bmp":
					return true;
			}

			return false;
		}
		
		public static IEnumerable<string> ImageFileExtensions
		{
			get
			{
				yield return "png";
				yield return "tif";
				yield return "tiff";
				yield return "jpg";
				yield return "jpeg";
				yield return "gif";
				yield return "bmp";
			}
		}
		
		/// <summary>
		/// Gets the get all image file types filter to allow users to open any image file type
		/// from Windows' standard "Open file..." dialog.
		/// </summary>
		/// <value>The get all image file types filter.</value>
		public static string AllImageFileFilter
		{
			get
			{
				StringBuilder result = new StringBuilder();
				result.Append(MsgStr.ImageFiles);
				result.Append("|");
				bool ff = true;
				foreach (string ext in ImageFileExtensions)
				{
					if (ff)
						ff = false;
					else
						result.Append(";");
					result.Append("*.");
					result.Append(ext);
				}
				result.Append("|(*.*)|*.*");

				return result.ToString();
			}
			
		}
		
		/// <summary>
		/// Gets the extension for file name of image data.
		/// </summary>
		/// <param name="data">image data</param>
		/// <returns>standard image extension, png by default</returns>
		public static string GetExtension(byte[] data)
		{
			if (data == null)
				return "";

			try
			{
				using (Image img = Image.FromStream(new MemoryStream(data)))
					return GetExtension(img);
			}
			catch (ArgumentException)
			{
				return "";
			}
		}

		/// <summary>
		/// Gets the extension for file name of image data.
		/// </summary>
		/// <param name="img">The image</param>
		/// <returns>standard image extension, png by default</returns>
		public static string GetExtension(Image img)
		{
			if (img == null)
				return "";

			string ext = "png";
			if (img.RawFormat.Equals(ImageFormat.Bmp))
				ext = "bmp";
			else if (img.RawFormat.Equals(ImageFormat.Gif))
				ext = "gif";
			else if (img.RawFormat.Equals(ImageFormat.Jpeg))
				ext = "jpeg";
			else if (img.RawFormat.Equals(ImageFormat.Tiff))
				ext = "tiff";

			return ext;
		}

		/// <summary>
		/// Saves an image as jpeg, with quality parameter.
		/// </summary>
		/// <param name="stream">The target stream</param>
		/// <param name="img">The image file</param>
		/// <param name="quality">Quality parameter (0 .. 100)</param>
		public static void SaveJpeg(Stream stream, Image img, int quality)
		{
			// Encoder parameter for image quality
			if (quality < 0 || quality > 100)
				throw new ArgumentOutOfRangeException("quality must be between 0 and 100.");

			// Encoder parameter for image quality
			EncoderParameters ep = new EncoderParameters(1);
			ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

			// Save the image using the selected encoder and parameters.
			img.Save(stream, GetEncoderInfo("image/jpeg"), ep);
		}
		/// <summary>
		/// Saves an image as jpeg, with quality parameter.
		/// </summary>
		/// <param name="path">The target file</param>
		/// <param name="img">The image file</param>
		/// <param name="quality">Quality parameter (0 .. 100)</param>
		public static void SaveJpeg(string path, Image img, int quality)
		{
			using (FileStream stream = new FileStream(path, FileMode.Create))
			{
				SaveJpeg(stream, img, quality);
			}
		}

		/// <summary>
		/// Gets the encoder information for the images.
		/// </summary>
		/// <param name="mimeType">Type of the MIME</param>
		/// <returns>an ImageCodecInfo object</returns>
		public static ImageCodecInfo GetEncoderInfo(String mimeType)
		{
			ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();

			// Find the correct image codec
			foreach (ImageCodecInfo encoder in encoders)
				if (encoder.MimeType == mimeType)
					return encoder;
			return null;
		}

		/// <summary>
		/// Generates a preview image of a text with a given font.
		/// </summary>
		/// <param name="fontname">the font family name</param>
		/// <param name="text">the text to display</param>
		/// <returns>the preview bitmap image, null if the given font is not available</returns>
		public static Bitmap GetFontPreviewImage(string fontname, string text)
		{
			try
			{
				PowerGui.Text.TextStyle ts = new PowerGui.Text.TextStyle();
				ts.FontFamily = fontname;

				using (Font font = ts.GetFont())
				using (PowerGui.Utils.ScreenGraphics screen = new PowerGui.Utils.ScreenGraphics())
				{
					// oh, make it real!
					Size size = Size.Ceiling(screen.Graphics.MeasureString(text, font));
					Bitmap result = new Bitmap(size.Width, size.Height);
					using (System.Drawing.Graphics graphic = System.Drawing.Graphics.FromImage(result))
					{
						graphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
						graphic.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
	
						graphic.DrawString(text, font, Brushes.Black, 0, 0);
					}
					
					return result;
				}
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
		
		/// <summary>
		/// Generates a preview image of a text with a given font.
		/// </summary>
		/// <param name="fontname">the font family name</param>
		/// <param name="text">the text to display</param>
		/// <returns>the preview bitmap image, null if the given font is not available</returns>
		public static byte[] GetFontPreviewData(string fontname, string text)
		{
			Bitmap bmp = GetFontPreviewImage(fontname, text);
			if (bmp == null)
				return null;
			
			byte[] buf = GetData(bmp);
			bmp.Dispose();
			
			return buf;
		}

		/// <summary>
		/// Gets the image's size in points at 72dpi.
		/// </summary>
		/// <param name="img">The image</param>
		/// <returns>the size in points</returns>
		public static SizeF GetPointSize(Image img)
		{
			if (img == null)
				return new SizeF();

			SizeF size = img.Size;
			return new SizeF(size.Width * 72.0f / img.HorizontalResolution,
				size.Height * 72.0f / img.VerticalResolution);
		}
	}
}
