// Stand-in for PowerGui.Tree (not served by any registry): a cell that edits with one control of type T.
using System.Windows.Forms;

namespace PowerGui.Tree
{
	public class DefaultTreeCell<T> : TreeCell where T : Control, new()
	{
		readonly T _control = new T();

		public T Control
		{
			get { return _control; }
		}

		public override Control EditingControl
		{
			get { return _control; }
		}
	}
}
