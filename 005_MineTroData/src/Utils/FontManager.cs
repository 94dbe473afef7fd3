using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Reflection;

using System.Drawing;
using PowerGui.Text;

namespace MineTro.Data.Utils {
	/// <summary>
	/// Helper class for getting fonts within MineTro.
	/// </summary>
	public class FontManager {
		private static System.Drawing.Text.PrivateFontCollection fontResource;

		public static FontFamily[] FontResources() {
			if(fontResource == null) {
				fontResource = new System.Drawing.Text.PrivateFontCollection();
				LoadFontResource(".");
				LoadFontResource("../res");
			}
			return fontResource.Families;
		}

		private static void LoadFontResource(string dir) {
			string assemblydir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			dir = Path.Combine(assemblydir, dir);
			dir = Path.GetFullPath(dir);
			if(Directory.Exists(dir)) {
				foreach(string file in Directory.GetFiles(dir, "*.ttf")) {
					fontResource.AddFontFile(file);
				}
			}
		}

		/// <summary>
		/// Given a font, gets a Mac name for it, e.g. Arial-Italic, TrebuchetMS-Bold
		/// </summary>
		/// <returns>The Mac name</returns>
		/// <param name="font">The font being considered</param>
		public static string GetMacOSXName(Font font) {
			if(font == null) {
				return null;
			}
			StringBuilder ret = new StringBuilder(font.Name.Length);
			foreach(char c in font.Name) {
				if(!char.IsWhiteSpace(c)) {
					ret.Append(c);
				}
			}
			if((font.Style & FontStyle.Bold) != 0) {
				ret.Append("-Bold");
			}
			if((font.Style & FontStyle.Italic) != 0) {
				ret.Append("-Italic");
			}
			return ret.ToString();
		}

		/// <summary>
		/// Given a Mac font name and an em height, predicts a font that fulfills the condition
		/// </summary>
		/// <returns>The font for the Mac name.</returns>
		/// <param name="macname">The Mac name of the font</param>
		/// <param name="size">The desired em height</param>
		public static Font GetFont(string macname, float size) {
			PowerGui.Text.TextStyle style = new PowerGui.Text.TextStyle();
			style.FontFamily = FontForMACOSXName(macname, FontFamily.GenericSansSerif).Name;
			// default is regular
			foreach(string part in macname.Split('-')) {
				string lower = part.ToLower();
				if(lower.IndexOf("bold") > -1 ||
					lower.IndexOf("wide") > -1 ||
						lower.IndexOf("thick") > -1) {
					style.Bold = true;
				}
				if(lower.IndexOf("oblique") > -1 ||
					lower.IndexOf("italic") > -1) {
					style.Italic = true;
				}
			}
			style.EmSize = size;
			return style.GetFont();
		}

		/// <summary>
		/// Given a dictionary of text attributes, infers a suitable font
		/// </summary>
		/// <returns>The font.</returns>
		/// <param name="attributes">The dictionary being examined</param>
		/// <param name="defaultF">The default family to use if not present</param>
		public static Font InferFont(IDictionary<string, object> attributes, FontFamily defaultF) {
			int underline, strikethrough;
			underline = strikethrough = 0;
			if(attributes.ContainsKey(NSStringDocument.NSUnderlineStyleAttributeName)) {
				underline = (int)(attributes[NSStringDocument.NSUnderlineStyleAttributeName]);
			}
			if(attributes.ContainsKey(NSStringDocument.NSStrikethroughStyleAttributeName)) {
				strikethrough = (int)(attributes[NSStringDocument.NSStrikethroughStyleAttributeName]);
			}

			FontStyle fs = FontStyle.Regular;
			FontFamily fam = defaultF;
			float emheight = 12;    // roughly equivalent to 16px
			NMWinFont winfont = attributes.ContainsKey(NSStringDocument.NMWinFontAttributeName) ?
				(NMWinFont)(attributes[NSStringDocument.NMWinFontAttributeName]) : null;
			if(winfont != null) {
				fam = FontForWinName(winfont.Name, defaultF);
				emheight = winfont.Size;
				if(winfont.Bold) {
					fs |= FontStyle.Bold;
				}
				if(winfont.Italic) {
					fs |= FontStyle.Italic;
				}
			} else {
				Font font = attributes.ContainsKey(NSStringDocument.NSFontAttributeName) ?
					(Font)(attributes[NSStringDocument.NSFontAttributeName]) : null;
				if(font == null) {
					return null;
				}
				fam = font.FontFamily;
				fs = font.Style;
				emheight = font.SizeInPoints;
			}
			if(strikethrough != 0) {
				fs |= FontStyle.Strikeout;
			}
			if(underline != 0) {
				fs |= FontStyle.Underline;
			}
			try {
				return GetFont(fam, emheight, fs);
			} catch(ArgumentException) {
				return null;
			}
		}

		private static Font GetFont(FontFamily fam, float emHeight, FontStyle fs) {
			if(!fam.IsStyleAvailable(fs)) {
				bool italic = ((fs & FontStyle.Italic) != 0);
				bool bold = ((fs & FontStyle.Bold) != 0);
				FontStyle deco = fs & (FontStyle.Underline | FontStyle.Strikeout);
				if(fam.IsStyleAvailable(GetStyle(!italic, bold))) {
					fs = GetStyle(!italic, bold);
				} else if(fam.IsStyleAvailable(GetStyle(italic, !bold))) {
					fs = GetStyle(italic, !bold);
				} else if(fam.IsStyleAvailable(GetStyle(!italic, !bold))) {
					fs = GetStyle(!italic, !bold);
				} else {
					throw new ArgumentException("fs");
				}
				fs |= deco;
			}
			if(emHeight <= 0) {
				emHeight = 12; // roughly 16px
			}
			return new Font(fam, emHeight, fs);
		}

		private static FontStyle GetStyle(bool italic, bool bold) {
			FontStyle ret = FontStyle.Regular;
			if(italic) {
				ret |= FontStyle.Italic;
			}
			if(bold) {
				ret |= FontStyle.Bold;
			}
			return ret;
		}

		/// <summary>
		/// Given the name of an original font on Mac OSX, finds the system equivalent (uses caching for improved performance)
		/// </summary>
		/// <returns>The font or the default if none found.</returns>
		/// <param name="name">The Mac name</param>
		/// <param name="defaultF">The default font to substitute</param>
		public static FontFamily FontForMACOSXName(string name, FontFamily defaultF) {
			string simplename = SimplifiedName(name);
			if(families.ContainsKey(name)) {
				if(families[name] == dummy) {
					return defaultF;
				}
				return (FontFamily)families[name];
			}

			int bestlen = 0;
			FontFamily found = null;
			foreach(FontFamily fam in FontFamily.Families) {
				string candname = SimplifiedName(fam.Name);
				families[candname] = fam;
				if(simplename.StartsWith(candname) && fam.Name.Length > bestlen) {
					found = fam;
					bestlen = fam.Name.Length;
				}
			}
			if(found == null) {
				families[name] = dummy;
				return defaultF;
			}
			families[name] = found;
			return found;
		}

		/// <summary>
		/// Given the name of an original font on Windows, finds the system equivalent (e.g. for copy and paste between platforms)
		/// </summary>
		/// <returns>The font (uses caching for improved performance).</returns>
		/// <param name="name">The Windows name</param>
		/// <param name="defaultF">The default font family to use</param>
		public static FontFamily FontForWinName(string name, FontFamily defaultF) {
			if(families.ContainsKey(name)) {
				if(families[name] == dummy) {
					return defaultF;
				}
				return (FontFamily)families[name];
			}
			int bestlen = 0;
			FontFamily found = null;
			foreach(FontFamily fam in FontFamily.Families) {
				string candname = fam.Name;
				if(name == candname) {
					found = fam;
					break;
				} else if(name.StartsWith(candname) && candname.Length > bestlen) {
					found = fam;
					bestlen = candname.Length;
				}
			}
			if(found == null) {
				families[name] = dummy;
				return defaultF;
			}
			families[name] = found;
			return found;
		}

		private static string SimplifiedName(string name) {
			StringBuilder ret = new StringBuilder(name.Length);
			foreach(char c in name) {
				if(!char.IsWhiteSpace(c)) {
					ret.Append(char.ToLowerInvariant(c));
				}
			}
			return ret.ToString();
		}

		private static object dummy = new object();
		private static Dictionary<string, object> families = new Dictionary<string, object>();
	}
}
