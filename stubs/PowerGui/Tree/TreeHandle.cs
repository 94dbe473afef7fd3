// Stand-in for PowerGui.Tree (not served by any registry): the expand/collapse handle in front of a node
// that has children, drawn in a 16 pixel square; the default is a box with a plus or a minus.
using System.Drawing;

namespace PowerGui.Tree
{
	public class TreeHandle
	{
		public virtual void Draw(Graphics g, PointF p, bool opened, bool over)
		{
			RectangleF box = new RectangleF(p.X + 4, p.Y + 4, 8, 8);
			g.FillRectangle(Brushes.White, box);
			g.DrawRectangle(over ? Pens.Orange : Pens.Gray, box.X, box.Y, box.Width, box.Height);
			g.DrawLine(Pens.Black, box.X + 2, box.Y + 4, box.Right - 2, box.Y + 4);
			if (!opened)
				g.DrawLine(Pens.Black, box.X + 4, box.Y + 2, box.X + 4, box.Bottom - 2);
		}
	}
}
