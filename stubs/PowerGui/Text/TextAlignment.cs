// Stand-in for PowerGui.Text (not served by any registry): the horizontal alignment of a line.
namespace PowerGui.Text
{
	public enum TextAlignment
	{
		Left,
		Right,
		Center
	}
}
