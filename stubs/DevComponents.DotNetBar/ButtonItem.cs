// Stand-in for DevComponents DotNetBar (not served by any registry): a button item, shown as a
// push button that stays pressed while Checked. A click raises Click, or pops up the sub items
// when it has any.
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public class ButtonItem : BaseItem
	{
		Image _image;
		bool _checked;
		eImagePosition _imagePosition;
		eButtonStyle _buttonStyle;

		public Image Image
		{
			get { return _image; }
			set { _image = value; Refresh(); }
		}

		public eImagePosition ImagePosition
		{
			get { return _imagePosition; }
			set { _imagePosition = value; Refresh(); }
		}

		public eButtonStyle ButtonStyle
		{
			get { return _buttonStyle; }
			set { _buttonStyle = value; Refresh(); }
		}

		public bool Checked
		{
			get { return _checked; }
			set { _checked = value; Refresh(); }
		}

		internal override Image MenuImage
		{
			get { return _image; }
		}

		internal override bool MenuChecked
		{
			get { return _checked; }
		}

		protected override Control CreateControl()
		{
			CheckBox button = new CheckBox();
			button.Appearance = Appearance.Button;
			button.AutoCheck = false;
			button.AutoSize = true;
			button.Click += delegate
			{
				if (SubItems.Count > 0)
					ShowSubItems(button);
				else
					RaiseClick();
			};
			Show(button);
			return button;
		}

		void Refresh()
		{
			CheckBox button = ShownControl as CheckBox;
			if (button != null)
				Show(button);
		}

		/// <summary>The default style shows the image alone when there is one; ImageAndText shows
		/// both, the image on the left.</summary>
		protected override string ShownText
		{
			get { return _image != null && _buttonStyle == eButtonStyle.Default ? "" : Text; }
		}

		void Show(CheckBox button)
		{
			button.Checked = _checked;
			button.Image = _image;
			button.TextImageRelation = TextImageRelation.ImageBeforeText;
			button.Text = ShownText;
		}
	}
}
