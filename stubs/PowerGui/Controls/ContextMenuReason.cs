// Stand-in for PowerGui.Controls (not served by any registry): what asked for a context menu.
namespace PowerGui.Controls
{
	public enum ContextMenuReason
	{
		Keyboard,
		MouseBlankAreaRight
	}
}
