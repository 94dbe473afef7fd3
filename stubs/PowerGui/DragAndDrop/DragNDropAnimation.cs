// Stand-in for PowerGui.DragAndDrop (not served by any registry): marks where a drag would drop by
// drawing a path with marching dashes.
using System.Drawing;
using System.Drawing.Drawing2D;
using PowerGui.Controls;

namespace PowerGui.DragAndDrop
{
	public class DragNDropAnimation : Animation
	{
		readonly GraphicsPath _path;
		float _dashOffset;

		public DragNDropAnimation(GraphicsPath path)
		{
			_path = path;
		}

		public override RectangleF Bounds
		{
			get
			{
				RectangleF r = _path.GetBounds();
				r.Inflate(2, 2);
				return r;
			}
		}

		public override bool NeedRepaint
		{
			get { return true; }
		}

		public override void Paint(Graphics g, Rectangle clip)
		{
			_dashOffset = (_dashOffset + 1) % 8;
			using (Pen pen = new Pen(Color.Blue, 0) { DashStyle = DashStyle.Dash, DashOffset = _dashOffset })
				g.DrawPath(pen, _path);
		}

		public override void Dispose()
		{
			_path.Dispose();
		}
	}
}
