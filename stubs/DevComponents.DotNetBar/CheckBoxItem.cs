// Stand-in for DevComponents DotNetBar (not served by any registry): a check box item, shown as a
// Windows Forms check box. CheckedChanged tells a change made by code from one made by the user.
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public class CheckBoxItem : BaseItem
	{
		bool _checked;
		bool _showing;
		eCheckBoxPosition _checkBoxPosition;

		public event CheckBoxChangeEventHandler CheckedChanged;

		public bool Checked
		{
			get { return _checked; }
			set { SetChecked(value, eEventSource.Code); }
		}

		public eCheckBoxPosition CheckBoxPosition
		{
			get { return _checkBoxPosition; }
			set
			{
				_checkBoxPosition = value;
				CheckBox box = ShownControl as CheckBox;
				if (box != null)
					box.CheckAlign = Align;
			}
		}

		ContentAlignment Align
		{
			get { return _checkBoxPosition == eCheckBoxPosition.Right ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft; }
		}

		internal override bool MenuChecked
		{
			get { return _checked; }
		}

		protected override Control CreateControl()
		{
			CheckBox box = new CheckBox();
			box.AutoSize = true;
			box.Checked = _checked;
			box.CheckAlign = Align;
			box.CheckedChanged += delegate
			{
				if (!_showing)
					SetChecked(box.Checked, eEventSource.Mouse);
			};
			return box;
		}

		void SetChecked(bool value, eEventSource source)
		{
			if (_checked == value)
				return;
			_checked = value;
			CheckBox box = ShownControl as CheckBox;
			if (box != null && box.Checked != value)
			{
				_showing = true;
				box.Checked = value;
				_showing = false;
			}
			if (CheckedChanged != null)
				CheckedChanged(this, new CheckBoxChangeEventArgs(this, source));
		}
	}
}
