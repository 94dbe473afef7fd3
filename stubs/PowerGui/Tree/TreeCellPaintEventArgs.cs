// Stand-in for PowerGui.Tree (not served by any registry): what a cell paints its node on.
using System.Drawing;

namespace PowerGui.Tree
{
	public class TreeCellPaintEventArgs : TreeCellEventArgs
	{
		public TreeCellPaintEventArgs(Graphics graphics, TreeNode node, Rectangle cellRect, bool selected) : base(node, cellRect)
		{
			Graphics = graphics;
			Selected = selected;
		}

		public Graphics Graphics { get; private set; }

		public bool Selected { get; private set; }
	}
}
