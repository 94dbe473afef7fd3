// Stand-in for PowerGui.Tree (not served by any registry): where a dragged node would go beside its target.
namespace PowerGui.Tree
{
	public enum DragLocation
	{
		Before,
		After,
		Child
	}
}
