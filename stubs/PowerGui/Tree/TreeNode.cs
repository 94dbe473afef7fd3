// Stand-in for PowerGui.Tree (not served by any registry): a node of a tree view, holding a value and
// its child nodes.
using System.Drawing;

namespace PowerGui.Tree
{
	public class TreeNode
	{
		public TreeNode()
		{
			ChildNodes = new TreeNodeCollection(this);
		}

		public TreeNode(object value) : this()
		{
			Value = value;
		}

		public object Value { get; set; }

		public TreeNodeCollection ChildNodes { get; private set; }

		public TreeNode ParentNode { get; internal set; }

		public bool Expanded { get; set; }

		public bool IsLeaf { get; set; }

		/// <summary>The size its cell measured, which the view lays rows out by.</summary>
		public Size Size { get; set; }

		/// <summary>The indices from the top of the tree down to this node.</summary>
		public TreePath TreePath
		{
			get
			{
				var indices = new System.Collections.Generic.List<int>();
				for (TreeNode node = this; node != null; node = node.ParentNode)
					if (node.ParentNode != null)
						indices.Insert(0, node.ParentNode.ChildNodes.IndexOf(node));
				return new TreePath(indices.ToArray());
			}
		}
	}
}
