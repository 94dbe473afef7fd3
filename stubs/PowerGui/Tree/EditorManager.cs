// Stand-in for PowerGui.Tree (not served by any registry): puts a cell's editing control over a node
// of a tree view and takes it away again.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Tree
{
	public class EditorManager
	{
		readonly TreeView _view;
		Control _control;

		internal EditorManager(TreeView view)
		{
			_view = view;
		}

		public event EventHandler EditingStarted;

		public bool IsEditing
		{
			get { return EditingNode != null; }
		}

		public TreeNode EditingNode { get; private set; }

		public bool StartEditing(TreeNode node, Rectangle cellRect)
		{
			StopEditing();
			TreeCell cell = _view.Cells.DefaultValue;
			TreeCellEventArgs e = new TreeCellEventArgs(node, cellRect);
			if (!cell.StartEditing(e))
				return false;
			EditingNode = node;
			_control = cell.EditingControl;
			_control.Bounds = cell.EditRect(e);
			_view.Controls.Add(_control);
			_control.Visible = true;
			_control.Focus();
			if (EditingStarted != null)
				EditingStarted(_view, EventArgs.Empty);
			return true;
		}

		public void StopEditing()
		{
			if (!IsEditing)
				return;
			TreeNode node = EditingNode;
			EditingNode = null;
			_control.Visible = false;
			_view.Controls.Remove(_control);
			_view.Measure(node, false);
			_view.Focus();
		}

		public void CancelEditing()
		{
			StopEditing();
		}
	}
}
