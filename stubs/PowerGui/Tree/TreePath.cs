// Stand-in for PowerGui.Tree (not served by any registry): the sibling indices leading to a node,
// ordered as the nodes appear from top to bottom.
using System;

namespace PowerGui.Tree
{
	public class TreePath : IComparable<TreePath>
	{
		readonly int[] _indices;

		public TreePath(int[] indices)
		{
			_indices = indices;
		}

		public int CompareTo(TreePath other)
		{
			for (int i = 0; i < _indices.Length && i < other._indices.Length; i++)
				if (_indices[i] != other._indices[i])
					return _indices[i].CompareTo(other._indices[i]);
			return _indices.Length.CompareTo(other._indices.Length);
		}
	}
}
