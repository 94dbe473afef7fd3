// Stand-in for PowerGui.Text (not served by any registry): a copy of part of a document's text,
// which can be shortened from its end.
namespace PowerGui.Text
{
	public class Fragment
	{
		readonly string _text;
		int _length;

		public Fragment(string text)
		{
			_text = text ?? "";
			_length = _text.Length;
		}

		/// <summary>The part of another fragment that starts at offset.</summary>
		public Fragment(Fragment text, int offset, int length)
			: this(text.ToString().Substring(offset, length))
		{
		}

		public int Length
		{
			get { return _length; }
			set { _length = System.Math.Max(0, System.Math.Min(value, _text.Length)); }
		}

		public char this[int index]
		{
			get { return _text.Substring(0, _length)[index]; }
		}

		public override string ToString()
		{
			return _text.Substring(0, _length);
		}

		public string ToString(int start, int length)
		{
			return ToString().Substring(start, length);
		}
	}
}
