// Stand-in for DevComponents DotNetBar (not served by any registry): a label item, shown as a
// Windows Forms label; it sizes itself to its text unless a width is given.
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public class LabelItem : BaseItem
	{
		Font _font;
		int _width;
		eBorderType _borderType;

		public Font Font
		{
			get { return _font; }
			set { _font = value; Refresh(); }
		}

		public int Width
		{
			get { return _width; }
			set { _width = value; Refresh(); }
		}

		public eBorderType BorderType
		{
			get { return _borderType; }
			set { _borderType = value; Refresh(); }
		}

		protected override Control CreateControl()
		{
			Label label = new Label();
			Show(label);
			return label;
		}

		void Refresh()
		{
			Label label = ShownControl as Label;
			if (label != null)
				Show(label);
		}

		void Show(Label label)
		{
			label.Font = _font;
			label.BorderStyle = BorderStyle.None;
			label.AutoSize = _width <= 0;
			if (_width > 0)
				label.Width = _width;
			label.TextAlign = ContentAlignment.MiddleLeft;
		}
	}
}
