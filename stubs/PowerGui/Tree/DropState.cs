// Stand-in for PowerGui.Tree (not served by any registry): the node a drag is over and where beside it
// the dragged nodes would go.
namespace PowerGui.Tree
{
	public class DropState
	{
		public DropState(DragLocation location, TreeNode target)
		{
			Location = location;
			Target = target;
		}

		public DragLocation Location { get; private set; }

		public TreeNode Target { get; private set; }
	}
}
