// Stand-in for DevComponents DotNetBar (not served by any registry): the look of a bar.
namespace DevComponents.DotNetBar
{
	public enum eDotNetBarStyle
	{
		Office2007
	}
}
