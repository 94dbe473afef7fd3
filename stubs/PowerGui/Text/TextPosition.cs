// Stand-in for PowerGui.Text (not served by any registry): where text starts in its layout box.
namespace PowerGui.Text
{
	public enum TextPosition
	{
		TopLeft,
		CenteredLeft
	}
}
