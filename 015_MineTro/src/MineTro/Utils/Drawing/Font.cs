/*
 * Builds fonts from installed or given font families for both GDI+ and WPF. GetFontSamples creates
 * one font per family, styled by GetAvailableStyle, and skips families whose font construction
 * throws ArgumentException. GetFontFamiliesFromSystemDrawingFont converts those samples into WPF
 * families by name. GetLogFont makes the same style choice at size 12 and copies the result into a
 * LOGFONT. GetFont shows a font dialog and returns a new font whose size is rounded to whole
 * points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MineTro.Utils.Drawing
{
	public static class Font
	{
		public static System.Drawing.Font[] GetFontSamples(float size)
		{
			return GetFontSamples(System.Drawing.FontFamily.Families, size);
		}
		public static System.Drawing.Font[] GetFontSamples(System.Drawing.FontFamily[] fontFamilies, float size)
		{
			// Both a null array and an empty array give null rather than an empty array, so
			// callers must check the result for null.
			if (fontFamilies != null)
			{
				if (fontFamilies.Length > 0)
				{
					List<System.Drawing.Font> ret = new List<System.Drawing.Font>(fontFamilies.Length);
					foreach (System.Drawing.FontFamily fontFamily in fontFamilies)
					{
						// A family that lacks the Regular style still gets a sample in its first
						// available style, so the Font constructor can succeed.
						System.Drawing.FontStyle fontStyle = fontFamily.GetAvailableStyle();
						try
						{
							System.Drawing.Font font = new System.Drawing.Font(fontFamily.Name, size, fontStyle);
							ret.Add(font);
						}
						catch (ArgumentException)
						{
							// The selected font face (FontFamily + FontStyle combination) is not
							// available
						}
					}
					return ret.ToArray();
				}
			}
			return null;
		}
		
		/// <summary>
		/// Tries Regular, Bold, Italic, Bold|Italic, Underline and Strikeout in that order and
		/// returns the first one the family reports as available; if none is reported, it returns
		/// Regular.
		/// </summary>
		static System.Drawing.FontStyle GetAvailableStyle(this System.Drawing.FontFamily family)
		{
			System.Drawing.FontStyle ret = System.Drawing.FontStyle.Regular;
			if (family.IsStyleAvailable(System.Drawing.FontStyle.Regular))
			{
				return ret;
			}
			if (family.IsStyleAvailable(System.Drawing.FontStyle.Bold))
			{
				ret = System.Drawing.FontStyle.Bold;
			}
			else
			{
				if (family.IsStyleAvailable(System.Drawing.FontStyle.Italic))
				{
					ret = System.Drawing.FontStyle.Italic;
				}
				else
				{
					if (family.IsStyleAvailable(System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))
					{
						ret = System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic;
					}
					else
					{
						if (family.IsStyleAvailable(System.Drawing.FontStyle.Underline))
						{
							ret = System.Drawing.FontStyle.Underline;
						}
						else
						{
							if (family.IsStyleAvailable(System.Drawing.FontStyle.Strikeout))
							{
								ret = System.Drawing.FontStyle.Strikeout;
							}
						}
					}
				}
			}
			return ret;
		}
		
		public static System.Drawing.Font GetFont(System.Drawing.Font font0)
		{
			using (System.Windows.Forms.FontDialog dlg = new System.Windows.Forms.FontDialog())
			{
				if (font0 != null)
				{
					dlg.Font = font0;
				}
				dlg.FontMustExist = true;
				dlg.ShowColor = false;
				dlg.ShowEffects = false;
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					using (System.Drawing.Font font = dlg.Font)
					{
						// The dialog's font is disposed by the using block, and the caller owns
						// the new copy; Math.Round rounds half to even, so 10.5 pt becomes 10 and
						// 11.5 pt becomes 12.
						return new System.Drawing.Font(font.FontFamily, (float)Math.Round(font.SizeInPoints), font.Style);
					}
				}
			}
			// Returned when the dialog is closed with any result other than OK.
			return null;
		}
		public static LOGFONT GetLogFont(string fontFamilyName)
		{
			System.Drawing.FontFamily fontFamily = new System.Drawing.FontFamily(fontFamilyName);
			System.Drawing.FontStyle fontStyle = fontFamily.GetAvailableStyle();
			System.Drawing.Font font = new System.Drawing.Font(fontFamily.Name, 12, fontStyle);
			LOGFONT logfont = new LOGFONT();
			font.ToLogFont(logfont);
			font.Dispose();
			fontFamily.Dispose();
			return logfont;
		}
		/// <summary>
		/// This method uses the GetFontSamples and creates WPF FontFamily objects from the samples
		/// </summary>
		/// <returns></returns>
		public static System.Windows.Media.FontFamily[] GetFontFamiliesFromSystemDrawingFont()
		{
			List<System.Windows.Media.FontFamily> ret = new List<System.Windows.Media.FontFamily>();
			System.Drawing.Font[] fonts = GetFontSamples(12);
			foreach (System.Drawing.Font font in fonts)
			{
				// Only the family name is carried over to WPF, so each GDI+ sample is disposed
				// once it has been read.
				ret.Add(new System.Windows.Media.FontFamily(font.Name));
				font.Dispose();
			}
			return ret.ToArray();
		}
	}
}
