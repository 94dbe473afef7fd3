// Stand-in for PowerGui.Text (not served by any registry): typed access to a character style table
// and the font it asks for.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace PowerGui.Text
{
	public class TextStyle
	{
		public const float DefaultEmSize = 12f;

		readonly Hashtable _table;

		public TextStyle()
		{
			_table = new Hashtable();
		}

		public TextStyle(ReadonlyHashtable style)
		{
			_table = style == null ? new Hashtable() : style.ToHashtable();
		}

		public TextStyle(Font font) : this()
		{
			FontFamily = font.FontFamily.Name;
			EmSize = font.SizeInPoints;
			Bold = font.Bold;
			Italic = font.Italic;
		}

		public string FontFamily
		{
			get { return _table[StyleFlag.FontFamily] as string; }
			set { _table[StyleFlag.FontFamily] = value; }
		}

		/// <summary>The installed family for FontFamily, or the generic sans serif one.</summary>
		public FontFamily ActualFamily
		{
			get { return FindFamily(FontFamily); }
		}

		public float EmSize
		{
			get { return _table[StyleFlag.EmSize] is float ? (float)_table[StyleFlag.EmSize] : DefaultEmSize; }
			set { _table[StyleFlag.EmSize] = value; }
		}

		public bool Bold
		{
			get { return _table[StyleFlag.Bold] is bool && (bool)_table[StyleFlag.Bold]; }
			set { _table[StyleFlag.Bold] = value; }
		}

		public bool Italic
		{
			get { return _table[StyleFlag.Italic] is bool && (bool)_table[StyleFlag.Italic]; }
			set { _table[StyleFlag.Italic] = value; }
		}

		public Font GetFont()
		{
			FontStyle style = FontStyle.Regular;
			if (Bold) style |= FontStyle.Bold;
			if (Italic) style |= FontStyle.Italic;
			if (_table[StyleFlag.Underline] is byte && (byte)_table[StyleFlag.Underline] > 0) style |= FontStyle.Underline;
			if (_table[StyleFlag.Strikethrough] is byte && (byte)_table[StyleFlag.Strikethrough] > 0) style |= FontStyle.Strikeout;
			FontFamily family = ActualFamily;
			if (!family.IsStyleAvailable(style))
				style &= ~(FontStyle.Bold | FontStyle.Italic);
			return new Font(family, EmSize > 0 ? EmSize : DefaultEmSize, style, GraphicsUnit.Point);
		}

		public Hashtable ToHashtable()
		{
			return (Hashtable)_table.Clone();
		}

		/// <summary>Only the keys named in the mask.</summary>
		public Hashtable ToHashtable(StyleFlag mask)
		{
			Hashtable result = new Hashtable();
			foreach (DictionaryEntry entry in _table)
				if (entry.Key is StyleFlag && (mask & (StyleFlag)entry.Key) != 0)
					result[entry.Key] = entry.Value;
			return result;
		}

		static readonly Dictionary<string, FontFamily> _families = new Dictionary<string, FontFamily>();

		static FontFamily FindFamily(string name)
		{
			if (string.IsNullOrEmpty(name))
				return System.Drawing.FontFamily.GenericSansSerif;
			lock (_families)
			{
				FontFamily family;
				if (!_families.TryGetValue(name, out family))
				{
					try
					{
						family = new FontFamily(name);
					}
					catch (System.ArgumentException)
					{
						family = System.Drawing.FontFamily.GenericSansSerif;
					}
					_families[name] = family;
				}
				return family;
			}
		}
	}
}
