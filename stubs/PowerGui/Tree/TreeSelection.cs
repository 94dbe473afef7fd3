// Stand-in for PowerGui.Tree (not served by any registry): the selected nodes of a tree view, in the
// order they were selected.
using System;
using System.Collections.Generic;

namespace PowerGui.Tree
{
	public class TreeSelection
	{
		readonly List<TreeNode> _nodes = new List<TreeNode>();

		public event TreeSelectionChangedHandler SelectionChanged;

		public TreeNode[] SelectedNodes
		{
			get { return _nodes.ToArray(); }
		}

		public bool IsEmpty
		{
			get { return _nodes.Count == 0; }
		}

		public bool IsSelected(TreeNode node)
		{
			return _nodes.Contains(node);
		}

		public void AddNodes(params TreeNode[] nodes)
		{
			bool changed = false;
			foreach (TreeNode node in nodes)
				if (node != null && !_nodes.Contains(node))
				{
					_nodes.Add(node);
					changed = true;
				}
			if (changed)
				OnSelectionChanged();
		}

		public void Clear()
		{
			if (_nodes.Count == 0)
				return;
			_nodes.Clear();
			OnSelectionChanged();
		}

		void OnSelectionChanged()
		{
			if (SelectionChanged != null)
				SelectionChanged(this, EventArgs.Empty);
		}
	}
}
