/*
 * Provides a drop-down picker for a line style. The closed box paints the chosen style's image,
 * and the popup is an owner-drawn list of seven styles. The box is its own IDropBoxController: it
 * hands the DropBox base its list as the drop panel and exposes ValueChanged and EditingStopped.
 * Selection flows both ways through SelectedLine. Setting it pushes the value into the list under
 * an ignoreChange guard, and a pick made in the list writes SelectedLine back and then reports
 * that editing stopped.
 */
using System;
using PowerGui.Controls;
using System.Windows.Forms;
using System.Drawing;
using MineTro.Data;
using System.Drawing.Drawing2D;

namespace MineTro.GUI
{
    [System.ComponentModel.DefaultEvent("ValueChanged")]
    public class LineDropBox : DropBox, IDropBoxController
    {
        DropPanel dropPanel = new DropPanel();

        public LineDropBox()
        {
            // Registers this instance as the base box's controller, which is how the DropPanel and
            // EditingStopped members below are exposed through IDropBoxController.
            Controller = this;
            dropPanel.SelectedValueChanged += delegate(object sender, EventArgs e)
            {
                // List changes caused by the SelectedLine setter arrive here while ignoreChange is
                // true and are dropped. Programmatic updates therefore neither loop back into the
                // setter nor raise EditingStopped; only a pick made in the list gets past.
                if (ignoreChange) return;
                SelectedLine = dropPanel.SelectedLine;
                if (dropEditingStopped != null)
                {
                    dropEditingStopped(this, EventArgs.Empty);
                }
            };
        }

        /// <summary>
        /// Minimum and maximum both pin the height to DefaultSize's 15. A zero width puts no width
        /// limit on the box in WinForms sizing, so the box keeps a single row height.
        /// </summary>
        protected override Size DefaultMinimumSize
        {
            get { return new Size(0, DefaultSize.Height); }
        }

        protected override Size DefaultMaximumSize
        {
            get { return new Size(0, DefaultSize.Height); }
        }

        protected override Size DefaultSize
        {
            get { return new Size(60, 15); }
        }

        /// <summary>
        /// Popup list bound to an array of seven LineStyle values. With OwnerDrawFixed, each row is
        /// painted from GetImage instead of as text.
        /// </summary>
        class DropPanel : ListBox
        {
            public DropPanel()
            {
                LineStyle[] item = new LineStyle[]
                {
                    LineStyle.Dotted, LineStyle.Dashed, LineStyle.Action,
                    LineStyle.Bold, LineStyle.Long, LineStyle.State, LineStyle.Message
                };
                DataSource = item;
                DrawMode = DrawMode.OwnerDrawFixed;

                Size = new Size(60, 60);
            }

            /// <summary>
            /// Returns Dotted whenever nothing is selected or the selected item is not a LineStyle,
            /// so callers always get a usable style.
            /// </summary>
            public LineStyle SelectedLine
            {
                get
                {
                    object o = SelectedItem;
                    if (o is LineStyle)
                    {
                        return (LineStyle)o;
                    }
                    return LineStyle.Dotted;
                }
                set
                {
                    SelectedItem = value;
                }
            }

            protected override void OnMeasureItem(MeasureItemEventArgs e)
            {
                base.OnMeasureItem(e);
                // The row position is clamped to 0..7, cast, and incremented, so position 0 asks
                // GetImage for enum value 1 and position 6 for value 7. An empty list reports -1,
                // which clamps to 0. The row size is the image plus 2 pixels of padding on each
                // side.
                int index = e.Index;
                if (index < 0) index = 0;
                if (index > 7) index = 7;
                Bitmap image = GetImage((LineStyle)index + 1);
                e.ItemHeight = image.Height + 4;
                e.ItemWidth = image.Width + 4;
            }

            protected override void OnDrawItem(DrawItemEventArgs e)
            {
                base.OnDrawItem(e);
                e.DrawBackground();
                e.DrawFocusRectangle();
                // Uses the same clamp-and-shift mapping as OnMeasureItem and places the image 2
                // pixels inside the row's top-left corner, within the padding measured there.
                int index = e.Index;
                if (index < 0) index = 0;
                if (index > 7) index = 7;
                Bitmap image = GetImage((LineStyle)index + 1);
                e.Graphics.DrawImage(image, e.Bounds.X + 2, e.Bounds.Y + 2);
            }
        }

        /// <summary>
        /// Maps each style to its resource bitmap. Any value not listed falls to the default branch
        /// and returns the Dotted image.
        /// </summary>
        private static Bitmap GetImage(LineStyle style)
        {
            switch (style)
            {
                default:
                case LineStyle.Dotted: return MsgStr.LineStyle1;
                case LineStyle.Dashed: return MsgStr.LineStyle2;
                case LineStyle.Action: return MsgStr.LineStyle3;
                case LineStyle.Bold: return MsgStr.LineStyle4;
                case LineStyle.Long: return MsgStr.LineStyle5;
                case LineStyle.State: return MsgStr.LineStyle6;
                case LineStyle.Message: return MsgStr.LineStyle7;
                case LineStyle.Fig8: return MsgStr.LineStyle8;
            }
        }

        /// <summary>
        /// ignoreChange is held for the whole setter body and cleared in finally, so an exception
        /// still leaves the list's change handler active.
        /// </summary>
        bool ignoreChange = false;
        MineTro.Data.LineStyle selLine;
        public MineTro.Data.LineStyle SelectedLine
        {
            get { return selLine; }
            set
            {
                ignoreChange = true;
                try
                {
                    // Re-assigning the current value still re-syncs the list's selection, but it
                    // returns before ValueChanged, so only real changes notify listeners.
                    if (selLine == value) { dropPanel.SelectedLine = value; return; }
                    selLine = value;
                    dropPanel.SelectedLine = value;
                    if (dropValueChanged != null)
                    {
                        dropValueChanged(this, EventArgs.Empty);
                    }
                }
                finally
                {
                    ignoreChange = false;
                }
            }
        }

        public override bool PopUp
        {
            get { return base.PopUp; }
            set
            {
                base.PopUp = value;
                if (value)
                {
                    // The self-assignment takes the equal-value path of the setter. It re-selects
                    // the current style in the list when the popup opens without raising
                    // ValueChanged.
                    SelectedLine = SelectedLine;
                }
            }
        }

        /// <summary>
        /// Paints the closed box: the current style's image, drawn 2 pixels inside
        /// DisplayRectangle.
        /// </summary>
        public void OnPaintValue(PaintEventArgs e, Rectangle rect)
        {
            Bitmap image = GetImage(SelectedLine);
            e.Graphics.DrawImage(image, DisplayRectangle.X + 2, DisplayRectangle.Y + 2);
        }

        Control IDropBoxController.DropPanel
        {
            get { return dropPanel; }
        }

        /// <summary>
        /// ValueChanged fires from the SelectedLine setter on real changes. EditingStopped is
        /// reachable only through the interface and fires after a user pick in the list.
        /// </summary>
        EventHandler dropValueChanged;
        public event EventHandler ValueChanged
        {
            add { dropValueChanged += value; }
            remove { dropValueChanged -= value; }
        }
        EventHandler dropEditingStopped;
        event EventHandler IDropBoxController.EditingStopped
        {
            add { dropEditingStopped += value; }
            remove { dropEditingStopped -= value; }
        }
    }
}
