/*
 * Draws, sizes and edits an outline node as a tree cell: its number string on the left, then its
 * rich-text document, with a TextViewEx control as the editor. Render, Measure and GetEditRect
 * each build a short-lived DocumentUI over the node's Text and place the document one pixel after
 * the number, so the painted text, the measured size and the editor bounds line up. StartEditing
 * loads the node's document into the control before base editing starts, and EditingValue reads
 * and writes that document.
 */
namespace MineTro.GUI
{
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using NRichEdit;
    using PowerGui.Text;
    using PowerGui.Tree;
    using PowerGui;
    using PowerGui.Controls;

    public class OutlineCell : DefaultTreeCell<TextViewEx>
    {
        #region Variable Declaration

        /// <summary>
        /// Hidden form shared by all cells, giving DocumentUI a measuring source in Measure and
        /// GetEditRect, where no Graphics is passed in.
        /// </summary>
        static System.Windows.Forms.Form backForm = new System.Windows.Forms.Form();

        #endregion

        public  OutlineCell()
        {
            this.Control.AutoScroll = false;
            this.Control.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Editable = true;
        }
        public override void Render(TreeCellPaintEventArgs e)
        {
            RenderBackground(e);
            
            OutlineNode node = (OutlineNode) e.Node;
            using (DocumentUI ui = new DocumentUI(DocumentUI.GetSource(e.Graphics)))
            {
                ui.Document = node.Text;
                Size numberSize = System.Windows.Forms.TextRenderer.MeasureText(e.Graphics, node.Number, this.Font);
                Point p = e.CellRect.Location;
                // Pushes the number down so its bottom meets the 18-pixel minimum row height, e.g.
                // a 13-pixel-high number moves down 5.
                if (numberSize.Height < 18)
                {
                    p.Y += 18 - numberSize.Height;
                }
                e.Graphics.DrawString(node.Number, this.Font, Brushes.Black, p);
                p.X = e.CellRect.X + numberSize.Width + 1;
                p.Y = e.CellRect.Y + 1;
                // The document paints at (0,0) of its own rectangle, so the origin is shifted to
                // its spot; the finally block restores the transform even if Paint throws, so
                // later drawing is not offset.
                Matrix originalTransform = e.Graphics.Transform;
                try
                {
                    e.Graphics.TranslateTransform(p.X, p.Y);
                    ui.Paint(new PaintUIEventArg(e.Graphics, new Rectangle(new Point(), e.CellRect.Size)));
                }
                finally
                {
                    e.Graphics.Transform = originalTransform;
                    // The Transform getter returns a new Matrix, so this copy is disposed here.
                    originalTransform.Dispose();
                }
            }
        }
      
        public override Size Measure(TreeNode node)
        {
            OutlineNode o = (OutlineNode)node;
            using (DocumentUI ui = new DocumentUI(DocumentUI.GetSource(backForm)))
            {
                ui.Document = o.Text;
                Size numberSize = System.Windows.Forms.TextRenderer.MeasureText(o.Number??"",this.Font);
                Size textSize = Size.Ceiling(ui.DocumentSize);
                // One pixel on each side of the number, e.g. number 20 and text 100 give width
                // 122; height is the largest of 18, the number and the text.
                int x = 1 + numberSize.Width + 1 + textSize.Width;
                int y = 18;
                if (numberSize.Height > y)
                {
                    y = numberSize.Height;
                }
                if (textSize.Height > y)
                {
                    y = textSize.Height;
                }
                return new Size(x,y);
            }
        }

        //The bounds at which the editor control is to appear.
        public override Rectangle EditRect(TreeCellEventArgs e)
        {
            return GetEditRect(e.Node,e.CellRect);
        }
        public Rectangle GetEditRect(TreeNode node,Rectangle cellRect)
        {
            OutlineNode o = (OutlineNode)node;
            using (DocumentUI ui = new DocumentUI(DocumentUI.GetSource(backForm)))
            {
                ui.Document = o.Text;
                Size numberSize = System.Windows.Forms.TextRenderer.MeasureText(o.Number??"", this.Font);
                Size textSize = Size.Ceiling(ui.DocumentSize);

                Point p = cellRect.Location;
                p.X += 1 + numberSize.Width + 1;
                p.Y += 1;
                Rectangle r = new Rectangle(p,textSize);
                // The editor's border padding is added outward so the text inside the control
                // lands where Render drew it, then Inflate adds one more pixel on every side.
                System.Windows.Forms.Padding pad = this.Control.GetBorderPadding();
                r.X -= pad.Left;
                r.Y -= pad.Top;
                r.Width += pad.Horizontal;
                r.Height += pad.Vertical;
                r.Inflate(1,1);
                return r;
            }
        }
        public override bool StartEditing(TreeCellEventArgs e)
        {
            // The editor works on the node's own Document object.
            this.Control.Document = ((OutlineNode) e.Node).Text;
            return base.StartEditing(e);
        }
        public override object EditingValue
        {
            get
            {
                return this.Control.Document;
            }
            set
            {
                this.Control.Document = (Document) value;
            }
        }
        public override EditorType EditorType
        {
            get
            {
                // Custom means the cell's TextViewEx is the editor.
                return EditorType.Custom;
            }
        }
    }
}
