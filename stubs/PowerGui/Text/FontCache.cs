// Stand-in for PowerGui.Text (not served by any registry): keeps one Font per distinct character style,
// released on Dispose.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PowerGui.Text
{
	public class FontCache : IDisposable
	{
		readonly Dictionary<string, Font> _fonts = new Dictionary<string, Font>();

		public Font GetFont(ReadonlyHashtable style)
		{
			TextStyle textStyle = new TextStyle(style);
			string key = string.Format("{0}|{1}|{2}|{3}|{4}|{5}", textStyle.FontFamily, textStyle.EmSize, textStyle.Bold, textStyle.Italic,
				style[StyleFlag.Underline], style[StyleFlag.Strikethrough]);
			Font font;
			if (!_fonts.TryGetValue(key, out font))
				_fonts[key] = font = textStyle.GetFont();
			return font;
		}

		public void Dispose()
		{
			foreach (Font font in _fonts.Values)
				font.Dispose();
			_fonts.Clear();
		}
	}
}
