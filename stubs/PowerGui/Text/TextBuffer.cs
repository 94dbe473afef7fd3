// Stand-in for PowerGui.Text (not served by any registry): read access to a document's text by line.
// A line ends after its '\n'; the last line has none.
using System.Collections.Generic;
using System.Text;

namespace PowerGui.Text
{
	public class TextBuffer
	{
		readonly StringBuilder _text;

		internal TextBuffer(StringBuilder text)
		{
			_text = text;
		}

		public Fragment GetLine(int line)
		{
			int start = GetLineOffset(line);
			int end = start;
			while (end < _text.Length && _text[end] != '\n')
				end++;
			if (end < _text.Length)
				end++;
			return new Fragment(_text.ToString(start, end - start));
		}

		/// <summary>The range cut at line ends: one fragment per line it touches.</summary>
		public List<Fragment> GetFragments(int start, int length)
		{
			var fragments = new List<Fragment>();
			int end = System.Math.Min(start + length, _text.Length);
			while (start < end)
			{
				int next = start;
				while (next < end && _text[next++] != '\n')
				{
				}
				fragments.Add(new Fragment(_text.ToString(start, next - start)));
				start = next;
			}
			if (fragments.Count == 0)
				fragments.Add(new Fragment(""));
			return fragments;
		}

		public int GetLineOffset(int line)
		{
			int offset = 0;
			for (int i = 0; i < line && offset <= _text.Length; i++)
			{
				while (offset < _text.Length && _text[offset] != '\n')
					offset++;
				offset++;
			}
			return System.Math.Min(offset, _text.Length);
		}

		public string ToPlainText()
		{
			return _text.ToString();
		}

		public char this[int offset]
		{
			get { return _text[offset]; }
		}

		/// <summary>The same as GetLineOfOffset.</summary>
		public int GetLineIndex(int offset)
		{
			return GetLineOfOffset(offset);
		}

		public int GetLineOfOffset(int offset)
		{
			int line = 0;
			for (int i = 0; i < offset && i < _text.Length; i++)
				if (_text[i] == '\n')
					line++;
			return line;
		}

		public override string ToString()
		{
			return _text.ToString();
		}
	}
}
