// Stand-in for PowerGui.Tree (not served by any registry): measures and paints a node's row and, when
// editable, puts an editing control over it. The default shows the node's value as text.
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Tree
{
	public class TreeCell
	{
		public TreeCell()
		{
			Font = Control.DefaultFont;
		}

		public Font Font { get; set; }

		public bool Editable { get; set; }

		public virtual EditorType EditorType
		{
			get { return EditorType.None; }
		}

		/// <summary>The control that edits the node, shown over its cell.</summary>
		public virtual Control EditingControl
		{
			get { return null; }
		}

		public virtual object EditingValue { get; set; }

		public virtual Size Measure(TreeNode node)
		{
			return TextRenderer.MeasureText(Text(node), Font);
		}

		public virtual void Render(TreeCellPaintEventArgs e)
		{
			RenderBackground(e);
			TextRenderer.DrawText(e.Graphics, Text(e.Node), Font, e.CellRect.Location,
				e.Selected ? SystemColors.HighlightText : SystemColors.ControlText);
		}

		protected void RenderBackground(TreeCellPaintEventArgs e)
		{
			if (e.Selected)
				e.Graphics.FillRectangle(SystemBrushes.Highlight, e.CellRect);
		}

		public virtual Rectangle EditRect(TreeCellEventArgs e)
		{
			return e.CellRect;
		}

		/// <summary>Prepares editing; false refuses it.</summary>
		public virtual bool StartEditing(TreeCellEventArgs e)
		{
			return Editable && EditingControl != null;
		}

		static string Text(TreeNode node)
		{
			return node.Value == null ? "" : node.Value.ToString();
		}
	}
}
