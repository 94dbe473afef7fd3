// Stand-in for PowerGui.Tree (not served by any registry): a node and the rectangle of its cell.
using System;
using System.Drawing;

namespace PowerGui.Tree
{
	public class TreeCellEventArgs : EventArgs
	{
		public TreeCellEventArgs(TreeNode node, Rectangle cellRect)
		{
			Node = node;
			CellRect = cellRect;
		}

		public TreeNode Node { get; private set; }

		public Rectangle CellRect { get; private set; }
	}
}
