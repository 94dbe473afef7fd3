// Stand-in for DevComponents DotNetBar (not served by any registry): the line drawn on one side of an element style.
namespace DevComponents.DotNetBar
{
	public enum eStyleBorderType
	{
		None,
		Solid
	}
}
