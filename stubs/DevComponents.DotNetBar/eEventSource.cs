// Stand-in for DevComponents DotNetBar (not served by any registry): where a check box item's change came from.
namespace DevComponents.DotNetBar
{
	public enum eEventSource
	{
		Code,
		Mouse
	}
}
