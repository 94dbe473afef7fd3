// Stand-in for PowerGui.Controls (not served by any registry): a box that paints a value through its
// controller and, when clicked, drops the controller's panel down below it.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Controls
{
	public class DropBox : Control
	{
		IDropBoxController _controller;
		ToolStripDropDown _dropDown;

		public DropBox()
		{
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		public IDropBoxController Controller
		{
			get { return _controller; }
			set
			{
				if (_controller != null)
					_controller.EditingStopped -= OnEditingStopped;
				_controller = value;
				if (_controller != null)
					_controller.EditingStopped += OnEditingStopped;
				_dropDown = null;
				Invalidate();
			}
		}

		public virtual bool PopUp
		{
			get { return _dropDown != null && _dropDown.Visible; }
			set
			{
				if (value == PopUp || _controller == null)
					return;
				if (!value)
				{
					_dropDown.Close();
					return;
				}
				if (_dropDown == null)
				{
					_dropDown = new ToolStripDropDown { Padding = Padding.Empty };
					_dropDown.Items.Add(new ToolStripControlHost(_controller.DropPanel) { Padding = Padding.Empty });
					_dropDown.Closed += (sender, e) => Invalidate();
				}
				_dropDown.Show(this, new Point(0, Height));
			}
		}

		void OnEditingStopped(object sender, EventArgs e)
		{
			PopUp = false;
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			PopUp = !PopUp;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Flat);
			if (_controller != null)
				_controller.OnPaintValue(e, DisplayRectangle);
		}
	}
}
