// Stand-in for DevComponents DotNetBar (not served by any registry): a panel of items, scrolling
// when they don't fit.
namespace DevComponents.DotNetBar
{
	public class ItemPanel : ItemControl
	{
	}
}
