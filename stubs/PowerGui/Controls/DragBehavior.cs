// Stand-in for PowerGui.Controls (not served by any registry): what dragging a tree's nodes does.
namespace PowerGui.Controls
{
	public enum DragBehavior
	{
		Disabled,
		DragDropInPlace
	}
}
