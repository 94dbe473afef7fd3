// Stand-in for PowerGui.Tree (not served by any registry): a scrollable tree of nodes, one row each,
// indented by level with an expand/collapse handle in front of nodes that have children. Clicking
// selects (Ctrl adds), the handle or the arrow keys expand and collapse, a double click, F2 or Enter
// edits the focused node through the default cell, and the selected nodes can be dragged onto others.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PowerGui.Controls;

namespace PowerGui.Tree
{
	public class TreeView : ScrollView
	{
		const int Indent = 16;
		TreeNodeCollection _nodes = new TreeNodeCollection();
		TreeNode _focused;
		DragBehavior _dragBehavior = DragBehavior.Disabled;
		bool _mayDrag;

		public TreeView()
		{
			IsMouseScroll = false;
			IsWheelZoom = false;
			IsKeyNavigate = false;
			BackColor = SystemColors.Window;
			Cells = new TreeCellCollection();
			Selection = new TreeSelection();
			Selection.SelectionChanged += (sender, e) => Invalidate();
			EditorManager = new EditorManager(this);
			TreeHandle = new TreeHandle();
		}

		public TreeCellCollection Cells { get; private set; }

		public TreeSelection Selection { get; private set; }

		public EditorManager EditorManager { get; private set; }

		public TreeHandle TreeHandle { get; set; }

		public TreeNodeCollection Nodes
		{
			get { return _nodes; }
			set
			{
				EditorManager.StopEditing();
				_nodes = value ?? new TreeNodeCollection();
				Selection.Clear();
				_focused = null;
				UpdateLayout();
			}
		}

		public TreeNode FocusedNode
		{
			get { return _focused; }
			set { _focused = value; Invalidate(); }
		}

		public TreeNode EditingNode
		{
			get { return EditorManager.EditingNode; }
		}

		public bool IsEditing
		{
			get { return EditorManager.IsEditing; }
		}

		public virtual DragBehavior DragBehavior
		{
			get { return _dragBehavior; }
			set { _dragBehavior = value; }
		}

		/// <summary>Where a drag over the view would drop, or null.</summary>
		public DropState DropTarget { get; private set; }

		/// <summary>The page point at a control point, in whole pixels, as rows are laid out.</summary>
		public new Point ToClient(Point point)
		{
			return Point.Round(base.ToClient(point));
		}

		internal static int RowHeight(TreeNode node)
		{
			return Math.Max(18, node.Size.Height);
		}

		/// <summary>Measures the node's cell, and its descendants' when recursive.</summary>
		public void Measure(TreeNode node, bool recursive)
		{
			node.Size = Cells.DefaultValue.Measure(node);
			if (recursive)
				foreach (TreeNode child in node.ChildNodes)
					Measure(child, true);
			UpdateLayout();
		}

		void UpdateLayout()
		{
			int width = 0, height = 0;
			foreach (TreeNode node in _nodes.VisibleNodes)
			{
				width = Math.Max(width, Level(node) * Indent + Indent + node.Size.Width);
				height += RowHeight(node);
			}
			AutoScrollMinSize = new Size(width, height);
			Invalidate();
		}

		static int Level(TreeNode node)
		{
			int level = 0;
			for (TreeNode p = node.ParentNode; p != null; p = p.ParentNode)
				level++;
			return level;
		}

		/// <summary>The cell rectangle of a shown node, in page pixels.</summary>
		Rectangle CellRect(TreeNode target)
		{
			int top = 0;
			foreach (TreeNode node in _nodes.VisibleNodes)
			{
				if (node == target)
					return new Rectangle(Level(node) * Indent + Indent, top, node.Size.Width, RowHeight(node));
				top += RowHeight(node);
			}
			return Rectangle.Empty;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.Transform = ClientTransform();
			int top = 0;
			foreach (TreeNode node in _nodes.VisibleNodes)
			{
				int x = Level(node) * Indent;
				if (!node.IsLeaf && node.ChildNodes.Count > 0)
					TreeHandle.Draw(e.Graphics, new PointF(x, top), node.Expanded, false);
				Rectangle cell = new Rectangle(x + Indent, top, node.Size.Width, RowHeight(node));
				Cells.DefaultValue.Render(new TreeCellPaintEventArgs(e.Graphics, node, cell, Selection.IsSelected(node)));
				if (node == _focused && Focused)
					ControlPaint.DrawFocusRectangle(e.Graphics, cell);
				if (DropTarget != null && DropTarget.Target == node)
					e.Graphics.DrawRectangle(Pens.Blue, cell.X, DropTarget.Location == DragLocation.After ? cell.Bottom - 1 : cell.Y,
						cell.Width, DropTarget.Location == DragLocation.Child ? cell.Height - 1 : 0);
				top += RowHeight(node);
			}
			e.Graphics.ResetTransform();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			PointF p = ToClient(e.Location);
			TreeNode node = _nodes.GetNodeAt(p.Y);
			_mayDrag = false;
			if (node == null)
				return;
			if (p.X >= Level(node) * Indent && p.X < Level(node) * Indent + Indent)
			{
				node.Expanded = !node.Expanded;
				UpdateLayout();
				return;
			}
			if ((ModifierKeys & Keys.Control) == 0 && !Selection.IsSelected(node))
				Selection.Clear();
			Selection.AddNodes(node);
			FocusedNode = node;
			_mayDrag = e.Button == MouseButtons.Left && DragBehavior != DragBehavior.Disabled;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (_mayDrag && (Math.Abs(e.X - MouseDownPoint.X) > 4 || Math.Abs(e.Y - MouseDownPoint.Y) > 4))
			{
				_mayDrag = false;
				object value = DragValue();
				if (value != null)
					StartDraging(DragDropEffects.Move, value);
			}
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			if (_focused != null)
				EditorManager.StartEditing(_focused, ToControl(CellRect(_focused)));
		}

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right: return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			List<TreeNode> rows = new List<TreeNode>(_nodes.VisibleNodes);
			int index = rows.IndexOf(_focused);
			switch (e.KeyCode)
			{
				case Keys.Up: index = Math.Max(0, index - 1); break;
				case Keys.Down: index = Math.Min(rows.Count - 1, index + 1); break;
				case Keys.Left: if (_focused != null) { _focused.Expanded = false; UpdateLayout(); } return;
				case Keys.Right: if (_focused != null) { _focused.Expanded = true; UpdateLayout(); } return;
				case Keys.F2: case Keys.Enter:
					if (_focused != null)
						EditorManager.StartEditing(_focused, ToControl(CellRect(_focused)));
					return;
				default: return;
			}
			if (index < 0 || index >= rows.Count)
				return;
			if ((e.Modifiers & Keys.Shift) == 0)
				Selection.Clear();
			Selection.AddNodes(rows[index]);
			FocusedNode = rows[index];
			ScrollToVisible(CellRect(rows[index]));
		}

		#region dragging

		/// <summary>What dragging the selection carries; null drags nothing.</summary>
		public virtual object DragValue()
		{
			DataObject data = new DataObject();
			data.SetData(typeof(TreeNode[]), Selection.SelectedNodes);
			return data;
		}

		/// <summary>The shown node under the drag.</summary>
		protected virtual TreeNode FindDropTarget(DragEventArgs e)
		{
			return _nodes.GetNodeAt(ToClient(PointToClient(new Point(e.X, e.Y))).Y);
		}

		/// <summary>Drops before a node over its top quarter, after it over its bottom quarter, else into it.</summary>
		protected virtual DropState FindDropState(DragEventArgs e)
		{
			TreeNode target = FindDropTarget(e);
			if (target == null)
				return null;
			Rectangle cell = CellRect(target);
			float y = ToClient(PointToClient(new Point(e.X, e.Y))).Y - cell.Y;
			DragLocation location = y < cell.Height / 4f ? DragLocation.Before : y > cell.Height * 3 / 4f ? DragLocation.After : DragLocation.Child;
			return new DropState(location, target);
		}

		protected override void OnDragOver(DragEventArgs drgevent)
		{
			base.OnDragOver(drgevent);
			DropTarget = DragBehavior == DragBehavior.Disabled ? null : FindDropState(drgevent);
			drgevent.Effect = DropTarget != null ? DragDropEffects.Move : DragDropEffects.None;
			Invalidate();
		}

		protected override void OnDragLeave(EventArgs e)
		{
			base.OnDragLeave(e);
			DropTarget = null;
			Invalidate();
		}

		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			base.OnDragDrop(drgevent);
			DropTarget = null;
			UpdateLayout();
		}

		#endregion
	}
}
