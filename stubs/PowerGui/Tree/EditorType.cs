// Stand-in for PowerGui.Tree (not served by any registry): how a cell edits its node.
namespace PowerGui.Tree
{
	public enum EditorType
	{
		None,
		Custom
	}
}
