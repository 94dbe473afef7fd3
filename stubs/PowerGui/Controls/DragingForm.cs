// Stand-in for PowerGui.Controls (not served by any registry): a borderless window that shows an image
// beside the mouse pointer while something is dragged.
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Controls
{
	public class DragingForm : Form
	{
		Image _image;

		public DragingForm()
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			TopMost = true;
			StartPosition = FormStartPosition.Manual;
		}

		/// <summary>Where the image's top left corner lies from the pointer.</summary>
		public Size MouseOffset { get; set; }

		public Image Image
		{
			get { return _image; }
			set
			{
				_image = value;
				if (value != null)
					ClientSize = value.Size;
				Invalidate();
			}
		}

		public void MoveToMouse()
		{
			Location = Control.MousePosition + MouseOffset;
		}

		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (_image != null)
				e.Graphics.DrawImage(_image, 0, 0, _image.Width, _image.Height);
		}
	}
}
