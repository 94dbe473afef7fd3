// Stand-in for DevComponents DotNetBar (not served by any registry): the border of a label item.
namespace DevComponents.DotNetBar
{
	public enum eBorderType
	{
		None
	}
}
