// Stand-in for DevComponents DotNetBar (not served by any registry): a bar of a ribbon, its items
// above its caption (the Text); with AutoOverflowEnabled it scrolls what doesn't fit.
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public class RibbonBar : ItemControl
	{
		public RibbonBar()
		{
			BackgroundStyle.PaddingBottom = Font.Height + 2;
		}

		public eDotNetBarStyle Style { get; set; }

		public bool AutoOverflowEnabled
		{
			get { return AutoScroll; }
			set { AutoScroll = value; }
		}

		protected override void OnTextChanged(System.EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle caption = new Rectangle(0, ClientSize.Height - Font.Height - 2, ClientSize.Width, Font.Height + 2);
			TextRenderer.DrawText(e.Graphics, Text, Font, caption, SystemColors.GrayText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}
	}
}
