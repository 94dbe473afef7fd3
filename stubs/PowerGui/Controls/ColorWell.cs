// Stand-in for PowerGui.Controls (not served by any registry): a swatch of a colour; clicking it opens
// the colour dialog.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Controls
{
	public class ColorWell : Control
	{
		Color _wellColor = Color.Black;

		public event EventHandler WellColorChanged;

		public Color WellColor
		{
			get { return _wellColor; }
			set
			{
				if (_wellColor == value)
					return;
				_wellColor = value;
				Invalidate();
				if (WellColorChanged != null)
					WellColorChanged(this, EventArgs.Empty);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle r = ClientRectangle;
			r.Inflate(-2, -2);
			using (Brush brush = new SolidBrush(Enabled ? _wellColor : SystemColors.Control))
				e.Graphics.FillRectangle(brush, r);
			ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken);
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			using (ColorDialog dialog = new ColorDialog { Color = _wellColor, FullOpen = true })
				if (dialog.ShowDialog(this) == DialogResult.OK)
					WellColor = dialog.Color;
		}
	}
}
