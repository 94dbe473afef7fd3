// Stand-in for PowerGui.Text (not served by any registry): the styles of a document as runs.
// Each position (a character, or a line for paragraph styles) has a style table; neighbours that
// share a table form one run.
using System.Collections;
using System.Collections.Generic;

namespace PowerGui.Text
{
	public class AttributedRange : IEnumerable<AttributedRange.AttributedItem>
	{
		public class AttributedItem
		{
			internal AttributedItem(int location, int length, ReadonlyHashtable attributes)
			{
				Location = location;
				Length = length;
				Attributes = attributes;
			}

			public int Location { get; private set; }
			public int Length { get; private set; }
			public int NextLocation { get { return Location + Length; } }
			public ReadonlyHashtable Attributes { get; private set; }
		}

		readonly List<ReadonlyHashtable> _styles;
		readonly System.Func<ReadonlyHashtable> _emptyStyle;
		List<AttributedItem> _runs;

		internal AttributedRange(List<ReadonlyHashtable> styles, System.Func<ReadonlyHashtable> emptyStyle)
		{
			_styles = styles;
			_emptyStyle = emptyStyle;
		}

		internal void Invalidate()
		{
			_runs = null;
		}

		List<AttributedItem> Runs
		{
			get
			{
				if (_runs == null)
				{
					_runs = new List<AttributedItem>();
					int start = 0;
					for (int i = 1; i <= _styles.Count; i++)
					{
						if (i == _styles.Count || !ReferenceEquals(_styles[i], _styles[start]))
						{
							_runs.Add(new AttributedItem(start, i - start, _styles[start]));
							start = i;
						}
					}
				}
				return _runs;
			}
		}

		public int Count
		{
			get { return Runs.Count; }
		}

		public AttributedItem this[int index]
		{
			get { return Runs[index]; }
		}

		/// <summary>The value of one style key at a position; past the end the last style counts.</summary>
		public object GetAttribute(int index, object key)
		{
			if (_styles.Count == 0)
				return _emptyStyle()[key];
			if (index >= _styles.Count)
				index = _styles.Count - 1;
			return _styles[System.Math.Max(0, index)][key];
		}

		public IEnumerator<AttributedItem> GetEnumerator()
		{
			return Runs.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
