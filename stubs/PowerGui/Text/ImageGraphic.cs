// Stand-in for PowerGui.Text (not served by any registry): an image that stands in a text as one
// character.
using System.Drawing;

namespace PowerGui.Text
{
	public class ImageGraphic
	{
		public ImageGraphic(Image image)
		{
			Image = image;
		}

		public Image Image { get; private set; }
	}
}
