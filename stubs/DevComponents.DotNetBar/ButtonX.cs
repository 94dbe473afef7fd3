// Stand-in for DevComponents DotNetBar (not served by any registry): a Windows Forms button that
// can hold sub items. With sub items it draws an arrow at its right end; a click on the arrow (or
// anywhere, with AutoExpandOnClick) pops them up as a menu instead of raising Click.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public class ButtonX : Button
	{
		const int ArrowWidth = 14;
		readonly ButtonItem _item = new ButtonItem();
		bool _onArrow;

		public ButtonX()
		{
			AutoExpandOnClick = true;
			ColorScheme = new ColorScheme();
		}

		public bool AutoExpandOnClick { get; set; }

		public ColorScheme ColorScheme { get; private set; }

		public SubItemsCollection SubItems
		{
			get { return _item.SubItems; }
		}

		public void RecalcLayout()
		{
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			_onArrow = e.X >= Width - ArrowWidth;
			base.OnMouseDown(e);
		}

		protected override void OnClick(EventArgs e)
		{
			bool onArrow = _onArrow;
			_onArrow = false;
			if (SubItems.Count > 0 && (AutoExpandOnClick || onArrow))
				_item.ShowSubItems(this);
			else
				base.OnClick(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (SubItems.Count == 0)
				return;
			int x = Width - ArrowWidth / 2, y = Height / 2;
			e.Graphics.FillPolygon(SystemBrushes.ControlText, new[] { new Point(x - 4, y - 2), new Point(x + 4, y - 2), new Point(x, y + 2) });
		}
	}
}
