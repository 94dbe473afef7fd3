// Stand-in for DevComponents DotNetBar (not served by any registry): an item that lays its sub
// items out in a row or a column, shown as a Windows Forms flow layout panel that follows its sub
// items as they are added and removed.
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public class ItemContainer : BaseItem
	{
		eOrientation _layoutOrientation;
		Size _minimumSize;

		public ItemContainer()
		{
			SubItems.Changed += delegate { Refresh(); };
		}

		public eOrientation LayoutOrientation
		{
			get { return _layoutOrientation; }
			set { _layoutOrientation = value; Refresh(); }
		}

		/// <summary>The same as LayoutOrientation.</summary>
		public eOrientation Orientation
		{
			get { return LayoutOrientation; }
			set { LayoutOrientation = value; }
		}

		public Size MinimumSize
		{
			get { return _minimumSize; }
			set { _minimumSize = value; Refresh(); }
		}

		protected override string ShownText
		{
			get { return ""; }
		}

		protected override Control CreateControl()
		{
			FlowLayoutPanel panel = new FlowLayoutPanel();
			panel.AutoSize = true;
			panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			panel.WrapContents = false;
			panel.Margin = Padding.Empty;
			Show(panel);
			return panel;
		}

		void Refresh()
		{
			FlowLayoutPanel panel = ShownControl as FlowLayoutPanel;
			if (panel != null)
				Show(panel);
		}

		void Show(FlowLayoutPanel panel)
		{
			panel.SuspendLayout();
			panel.FlowDirection = _layoutOrientation == eOrientation.Vertical ? FlowDirection.TopDown : FlowDirection.LeftToRight;
			panel.MinimumSize = _minimumSize;
			panel.Controls.Clear();
			foreach (BaseItem item in SubItems)
				panel.Controls.Add(item.GetControl());
			panel.ResumeLayout(true);
		}
	}
}
