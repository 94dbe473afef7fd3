// Stand-in for DevComponents DotNetBar (not served by any registry): the background of an item
// control: its colour, a border line and width on each side, and the padding inside the border.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public class ElementStyle
	{
		Color _backColor, _borderColor;
		eStyleBorderType _borderTop, _borderLeft, _borderRight, _borderBottom;
		int _borderTopWidth, _borderLeftWidth, _borderRightWidth, _borderBottomWidth;
		int _paddingTop, _paddingLeft, _paddingRight, _paddingBottom;

		internal event EventHandler Changed;

		public Color BackColor { get { return _backColor; } set { _backColor = value; OnChanged(); } }
		public Color BorderColor { get { return _borderColor; } set { _borderColor = value; OnChanged(); } }
		public eStyleBorderType BorderTop { get { return _borderTop; } set { _borderTop = value; OnChanged(); } }
		public eStyleBorderType BorderLeft { get { return _borderLeft; } set { _borderLeft = value; OnChanged(); } }
		public eStyleBorderType BorderRight { get { return _borderRight; } set { _borderRight = value; OnChanged(); } }
		public eStyleBorderType BorderBottom { get { return _borderBottom; } set { _borderBottom = value; OnChanged(); } }
		public int BorderTopWidth { get { return _borderTopWidth; } set { _borderTopWidth = value; OnChanged(); } }
		public int BorderLeftWidth { get { return _borderLeftWidth; } set { _borderLeftWidth = value; OnChanged(); } }
		public int BorderRightWidth { get { return _borderRightWidth; } set { _borderRightWidth = value; OnChanged(); } }
		public int BorderBottomWidth { get { return _borderBottomWidth; } set { _borderBottomWidth = value; OnChanged(); } }
		public int PaddingTop { get { return _paddingTop; } set { _paddingTop = value; OnChanged(); } }
		public int PaddingLeft { get { return _paddingLeft; } set { _paddingLeft = value; OnChanged(); } }
		public int PaddingRight { get { return _paddingRight; } set { _paddingRight = value; OnChanged(); } }
		public int PaddingBottom { get { return _paddingBottom; } set { _paddingBottom = value; OnChanged(); } }

		/// <summary>The space taken inside the bounds: the drawn borders and the padding.</summary>
		internal Padding Inner
		{
			get
			{
				return new Padding(
					Width(_borderLeft, _borderLeftWidth) + _paddingLeft, Width(_borderTop, _borderTopWidth) + _paddingTop,
					Width(_borderRight, _borderRightWidth) + _paddingRight, Width(_borderBottom, _borderBottomWidth) + _paddingBottom);
			}
		}

		internal void PaintBorders(Graphics g, Rectangle bounds)
		{
			using (Brush brush = new SolidBrush(_borderColor.IsEmpty ? SystemColors.ControlDark : _borderColor))
			{
				int top = Width(_borderTop, _borderTopWidth), left = Width(_borderLeft, _borderLeftWidth);
				int right = Width(_borderRight, _borderRightWidth), bottom = Width(_borderBottom, _borderBottomWidth);
				g.FillRectangle(brush, bounds.Left, bounds.Top, bounds.Width, top);
				g.FillRectangle(brush, bounds.Left, bounds.Bottom - bottom, bounds.Width, bottom);
				g.FillRectangle(brush, bounds.Left, bounds.Top, left, bounds.Height);
				g.FillRectangle(brush, bounds.Right - right, bounds.Top, right, bounds.Height);
			}
		}

		static int Width(eStyleBorderType type, int width)
		{
			return type == eStyleBorderType.None ? 0 : width;
		}

		void OnChanged()
		{
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}
	}
}
