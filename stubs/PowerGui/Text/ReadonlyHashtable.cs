// Stand-in for PowerGui.Text (not served by any registry): a style table that is never changed
// after it is made; a change makes a new table, so runs that share a table share a style.
using System.Collections;

namespace PowerGui.Text
{
	public class ReadonlyHashtable : IEnumerable
	{
		public static readonly ReadonlyHashtable Empty = new ReadonlyHashtable(new Hashtable());

		readonly Hashtable _table;

		public ReadonlyHashtable(Hashtable table)
		{
			_table = table == null ? new Hashtable() : (Hashtable)table.Clone();
		}

		public object this[object key]
		{
			get { return _table[key]; }
		}

		public int Count
		{
			get { return _table.Count; }
		}

		public bool Contains(object key)
		{
			return _table.Contains(key);
		}

		public Hashtable ToHashtable()
		{
			return (Hashtable)_table.Clone();
		}

		internal ReadonlyHashtable Merge(Hashtable changes)
		{
			Hashtable merged = ToHashtable();
			foreach (DictionaryEntry entry in changes)
				merged[entry.Key] = entry.Value;
			return new ReadonlyHashtable(merged);
		}

		public IEnumerator GetEnumerator()
		{
			return _table.GetEnumerator();
		}
	}
}
