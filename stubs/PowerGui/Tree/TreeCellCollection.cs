// Stand-in for PowerGui.Tree (not served by any registry): the cells of a tree view; the default cell
// measures, paints and edits every node.
namespace PowerGui.Tree
{
	public class TreeCellCollection
	{
		TreeCell _default = new TreeCell();

		public TreeCell DefaultValue
		{
			get { return _default; }
			set { _default = value ?? new TreeCell(); }
		}
	}
}
