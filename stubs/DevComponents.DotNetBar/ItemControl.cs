// Stand-in for DevComponents DotNetBar (not served by any registry): a control that shows items.
// Its items stand in one root container whose panel fills the control inside the background
// style's border and padding; with EnableDragDrop the user drags an item onto another to move it
// there.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public class ItemControl : Panel
	{
		readonly ItemContainer _root = new ItemContainer();
		readonly Control _rootPanel;
		readonly HashSet<Control> _hooked = new HashSet<Control>();

		public ItemControl()
		{
			BackgroundStyle = new ElementStyle();
			BackgroundStyle.Changed += delegate { ApplyStyle(); };
			_rootPanel = _root.GetControl();
			_rootPanel.ControlAdded += (sender, e) => HookDrag(e.Control);
			Controls.Add(_rootPanel);
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		public SubItemsCollection Items
		{
			get { return _root.SubItems; }
		}

		public eOrientation LayoutOrientation
		{
			get { return _root.LayoutOrientation; }
			set { _root.LayoutOrientation = value; }
		}

		public ElementStyle BackgroundStyle { get; private set; }

		/// <summary>The library's own licence key; kept, never checked.</summary>
		public string LicenseKey { get; set; }

		public bool EnableDragDrop { get; set; }

		void ApplyStyle()
		{
			if (!BackgroundStyle.BackColor.IsEmpty)
				BackColor = BackgroundStyle.BackColor;
			Padding = BackgroundStyle.Inner;
			_rootPanel.Location = new Point(Padding.Left, Padding.Top);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			BackgroundStyle.PaintBorders(e.Graphics, ClientRectangle);
		}

		void HookDrag(Control itemControl)
		{
			if (!_hooked.Add(itemControl))
				return;
			itemControl.AllowDrop = true;
			itemControl.MouseMove += (sender, e) =>
			{
				if (EnableDragDrop && e.Button == MouseButtons.Left)
					itemControl.DoDragDrop(itemControl, DragDropEffects.Move);
			};
			itemControl.DragOver += (sender, e) =>
			{
				e.Effect = EnableDragDrop && IndexOf(e.Data.GetData(e.Data.GetFormats()[0]) as Control) >= 0 ? DragDropEffects.Move : DragDropEffects.None;
			};
			itemControl.DragDrop += (sender, e) =>
			{
				int from = IndexOf(e.Data.GetData(e.Data.GetFormats()[0]) as Control), to = IndexOf(itemControl);
				if (from < 0 || to < 0 || from == to)
					return;
				BaseItem item = Items[from];
				Items.RemoveAt(from);
				Items.Insert(to, item);
			};
		}

		int IndexOf(Control itemControl)
		{
			for (int i = 0; i < Items.Count; i++)
				if (Items[i].GetControl() == itemControl)
					return i;
			return -1;
		}
	}
}
