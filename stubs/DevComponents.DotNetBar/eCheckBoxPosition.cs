// Stand-in for DevComponents DotNetBar (not served by any registry): the side of its text on which a check box item shows its box.
namespace DevComponents.DotNetBar
{
	public enum eCheckBoxPosition
	{
		Left,
		Right
	}
}
