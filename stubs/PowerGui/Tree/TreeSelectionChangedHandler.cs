// Stand-in for PowerGui.Tree (not served by any registry): handles a change of a tree view's selection.
using System;

namespace PowerGui.Tree
{
	public delegate void TreeSelectionChangedHandler(object sender, EventArgs e);
}
