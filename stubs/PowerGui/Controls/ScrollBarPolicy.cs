// Stand-in for PowerGui.Controls (not served by any registry): when a scroll view shows a scroll bar.
namespace PowerGui.Controls
{
	public enum ScrollBarPolicy
	{
		AsNeeded,
		AlwaysOn,
		AlwaysOff
	}
}
