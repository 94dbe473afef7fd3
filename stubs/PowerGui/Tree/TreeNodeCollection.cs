// Stand-in for PowerGui.Tree (not served by any registry): the child nodes of a node, or the top nodes
// of a view. Adding a node to a collection makes the collection's owner its parent.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PowerGui.Tree
{
	public class TreeNodeCollection : Collection<TreeNode>
	{
		readonly TreeNode _owner;

		public TreeNodeCollection()
		{
		}

		internal TreeNodeCollection(TreeNode owner)
		{
			_owner = owner;
		}

		protected override void InsertItem(int index, TreeNode item)
		{
			base.InsertItem(index, item);
			item.ParentNode = _owner;
		}

		protected override void SetItem(int index, TreeNode item)
		{
			base.SetItem(index, item);
			item.ParentNode = _owner;
		}

		/// <summary>Every node, parents before their children.</summary>
		public IEnumerable<TreeNode> AllNodes
		{
			get
			{
				foreach (TreeNode node in this)
				{
					yield return node;
					foreach (TreeNode child in node.ChildNodes.AllNodes)
						yield return child;
				}
			}
		}

		/// <summary>The nodes shown, top to bottom: those whose parents are all expanded.</summary>
		public IEnumerable<TreeNode> VisibleNodes
		{
			get
			{
				foreach (TreeNode node in this)
				{
					yield return node;
					if (node.Expanded)
						foreach (TreeNode child in node.ChildNodes.VisibleNodes)
							yield return child;
				}
			}
		}

		/// <summary>The shown node whose row holds the height y, counted from the top row.</summary>
		public TreeNode GetNodeAt(float y)
		{
			float top = 0;
			foreach (TreeNode node in VisibleNodes)
			{
				top += TreeView.RowHeight(node);
				if (y < top)
					return y >= 0 ? node : null;
			}
			return null;
		}

		public void Sort(IComparer<TreeNode> comparer, bool recursive)
		{
			List<TreeNode> items = new List<TreeNode>(this);
			items.Sort(comparer);
			Clear();
			foreach (TreeNode item in items)
			{
				Add(item);
				if (recursive)
					item.ChildNodes.Sort(comparer, true);
			}
		}
	}
}
