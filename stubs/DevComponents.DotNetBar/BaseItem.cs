// Stand-in for DevComponents DotNetBar (not served by any registry): an item of a bar, panel or
// button. An item is no control itself: the control that hosts it asks it for the plain Windows
// Forms control that shows it (GetControl), and for menu entries when its sub items pop up.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public class BaseItem : Component
	{
		string _text = "";
		Cursor _cursor;
		Control _control;

		public BaseItem()
		{
			SubItems = new SubItemsCollection(this);
		}

		public string Name { get; set; }

		public object Tag { get; set; }

		/// <summary>Starts a new group: a separator stands before the item in a menu.</summary>
		public bool BeginGroup { get; set; }

		public BaseItem Parent { get; internal set; }

		public SubItemsCollection SubItems { get; private set; }

		public event EventHandler Click;

		public virtual string Text
		{
			get { return _text; }
			set
			{
				_text = value ?? "";
				if (_control != null)
					_control.Text = ShownText;
			}
		}

		public Cursor Cursor
		{
			get { return _cursor; }
			set
			{
				_cursor = value;
				if (_control != null)
					_control.Cursor = value;
			}
		}

		/// <summary>The control that shows this item, made on first use.</summary>
		internal Control GetControl()
		{
			if (_control == null)
			{
				_control = CreateControl();
				_control.Text = ShownText;
				if (_cursor != null)
					_control.Cursor = _cursor;
			}
			return _control;
		}

		/// <summary>The text that the control shows.</summary>
		protected virtual string ShownText
		{
			get { return _text; }
		}

		/// <summary>The control once made, else null.</summary>
		protected Control ShownControl
		{
			get { return _control; }
		}

		protected virtual Control CreateControl()
		{
			Label label = new Label();
			label.AutoSize = true;
			return label;
		}

		protected virtual void OnClick(EventArgs e)
		{
			if (Click != null)
				Click(this, e);
		}

		internal void RaiseClick()
		{
			OnClick(EventArgs.Empty);
		}

		/// <summary>Pops the sub items up as a menu below the given control.</summary>
		internal void ShowSubItems(Control below)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			AddMenuItems(menu.Items);
			menu.Closed += delegate { below.BeginInvoke(new MethodInvoker(menu.Dispose)); };
			menu.Show(below, new Point(0, below.Height));
		}

		void AddMenuItems(ToolStripItemCollection menu)
		{
			foreach (BaseItem item in SubItems)
			{
				if (item.BeginGroup && menu.Count > 0)
					menu.Add(new ToolStripSeparator());
				ToolStripMenuItem entry = new ToolStripMenuItem(item.Text, item.MenuImage);
				entry.Checked = item.MenuChecked;
				BaseItem clicked = item;
				if (item.SubItems.Count > 0)
					item.AddMenuItems(entry.DropDownItems);
				else
					entry.Click += delegate { clicked.RaiseClick(); };
				menu.Add(entry);
			}
		}

		internal virtual Image MenuImage
		{
			get { return null; }
		}

		internal virtual bool MenuChecked
		{
			get { return false; }
		}
	}
}
