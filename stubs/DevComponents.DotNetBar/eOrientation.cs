// Stand-in for DevComponents DotNetBar (not served by any registry): the direction in which a container lays out its items.
namespace DevComponents.DotNetBar
{
	public enum eOrientation
	{
		Horizontal,
		Vertical
	}
}
