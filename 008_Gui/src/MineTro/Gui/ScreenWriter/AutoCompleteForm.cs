/*
 * Shows a popup list of uppercased suggestions just below an editor's caret, flipping above it or
 * shifting left so it stays on the screen that holds the caret. ShowAt finds the editor's
 * top-level control, makes it the master and owner, stores the caret in the master's client
 * coordinates, shows the popup and hands focus back to the editor. Because the caret is kept
 * relative to the master, the master's LocationChanged handler can place the popup again when the
 * window moves. Callers drive selection through Suggest and MoveKey. Enter or a double-click
 * raises StringSelected.
 */
using System.Windows.Forms;

using System;
using System.Drawing;
using System.Collections.Generic;
using MineTro.GUI.ScreenWriter;
using Rectangle = System.Drawing.Rectangle;


namespace MineTro.GUI.ScreenWriter {
    /// <summary>
    /// Stand-alone form for displaying auto-complete suggestions.
    /// </summary>
    public partial class AutoCompleteForm : Form {

        /// <summary>
        /// Original list; the list box holds uppercased copies in the same order, so an index into
        /// this list also selects the matching list box row.
        /// </summary>
        private IList<string> items = null;
        /// <summary>
        /// Kept in the master's client coordinates so it stays valid when the master moves.
        /// </summary>
        private Rectangle caretLoc;
        private Control master = null;

        /// <summary> Constructor </summary>
        public AutoCompleteForm() {
            InitializeComponent();
            Opacity = 0.85;
        }

        /// <summary> The list of suggestions. </summary>
        public IList<string> Items {
            set {
                // Compared by reference, so passing the same list instance again leaves the list
                // box unchanged.
                if (items != value) {
                    items = value;
                    // BeginUpdate stops repainting while the list is refilled; the finally block
                    // makes sure EndUpdate always runs.
                    listBox1.BeginUpdate();
                    try {
                        listBox1.Items.Clear();
                        if (value != null) {
                            foreach (String s in value) {
                                listBox1.Items.Add(s.ToUpper());
                            }
                        }
                        // A null or empty list hides the popup rather than showing an empty box.
                        if (listBox1.Items.Count == 0)
                            Hide();

                    }
                    finally {
                        listBox1.EndUpdate();
                    }
                }
            }
        }

        /// <summary> Override to capture closing and actually just hide instead
        /// so we can redisplay it quickly. </summary>
        protected override void OnFormClosing(FormClosingEventArgs e) {
            base.OnFormClosing(e);
            // Only these close reasons are turned into a hide; others, such as Windows shutting
            // down or the application exiting, let the form close for real.
            switch (e.CloseReason) {
            case CloseReason.None:
            case CloseReason.MdiFormClosing:
            case CloseReason.UserClosing:
            case CloseReason.FormOwnerClosing:
                e.Cancel = true;
                Hide();
                break;

            default:
                break;
            }
        }

        /// <summary> Display this form as a child object of the control "ctrl",
        /// located somewhere around caret like an autocomplete form. </summary>
        public void ShowAt(Control ctrl, Rectangle caret) {
            if (listBox1.Items.Count == 0)
            {
                Hide();
                return;
            }
            if (ctrl == null)
                return;
            Control ctrlTop = null;
            if (ctrl.TopLevelControl != null) {
                if (ctrl.TopLevelControl.FindForm() != null)
                    ctrlTop = ctrl.TopLevelControl.FindForm();
                ctrlTop = ctrl.TopLevelControl;
            }
            // With no top-level control there is nothing to position against or follow.
            if (ctrlTop == null)
                return;

            Master = ctrlTop;
            // The caret rectangle arrives in ctrl's client coordinates; it goes to screen
            // coordinates, then into the master's client coordinates.
            SetCaretLocation(ctrlTop.RectangleToClient(ctrl.RectangleToScreen(caret)));
            Show();            
            // Gives focus back to the editor so typing continues while the popup is visible.
            ctrl.Focus();
        }


        /// <summary>
        /// Needs master to be set, since the stored caret is relative to it.
        /// </summary>
        private void SetCaretLocation(Rectangle caret) {
            caretLoc = caret;
            caret = master.RectangleToScreen(caret);
            Rectangle screen = new Rectangle();
            // If no screen contains the caret's top-left corner, screen stays an empty rectangle
            // at the origin.
            foreach (Screen screenTest in Screen.AllScreens) {
                if (screenTest.Bounds.Contains(caret.Location)) {
                    screen = screenTest.Bounds;
                    break;
                }
            }
            Size size = Size;
            // Despite its name, x holds the vertical position. With the caret bottom at 950, a
            // height of 173 and a screen bottom of 1080, 1123 overflows, so the popup goes above
            // the caret at caret.Y - 173.
            int x = caret.Bottom;
            if (x + size.Height > screen.Bottom)
                x = caret.Y - size.Height;

            // Despite its name, y holds the horizontal position. With a caret X of 1800, a width
            // of 170 and a screen right edge of 1920, the popup moves left to 1750.
            int y = caret.X;
            if (y + size.Width > screen.Right)
                y = screen.Right - size.Width;

            Location = new Point(y, x);
        }

        /// <summary> The master control. Set this to override the default owner,
        /// location, or visibility behavior. </summary>
        private Control Master {
            set {
                if (master != value) {
                    if (master != null) {
                        // Detaching from the old master stops the popup from following a window it
                        // no longer belongs to.
                        master.LocationChanged -= master_LocationChanged;
                    }
                    master = value;
                    // Becomes null when the master is not a Form.
                    Owner = value as Form;

                    if (master != null) {
                        master.LocationChanged += master_LocationChanged;
                    }
                }
            }
        }

        void master_LocationChanged(object sender, EventArgs e) {
            // A hidden popup is not moved; ShowAt places it again next time.
            if (Visible) {
                SetCaretLocation(caretLoc);
            }
        }

        private void HDoubleClicked(object sender, EventArgs e) {
            OnStringSelected();
        }

        private void HKeyPressed(object sender, KeyPressEventArgs e) {
            // Enter picks the current row.
            if (e.KeyChar == '\n' || e.KeyChar == '\r')
                OnStringSelected();
        }

        /// <summary> The user has somehow selected a string from this form. </summary>
        public event EventHandler StringSelected;

        private void OnStringSelected() {
            DialogResult = DialogResult.OK;
            if (StringSelected != null)
                StringSelected(this, EventArgs.Empty);
        }


        /// <summary> Gets the selected string. </summary>
        /// <value>The selected item.</value>
        public String SelectedItem {
            get { return (string)listBox1.SelectedItem; }
            set { listBox1.SelectedItem = value; }
        }

        /// <summary> Gets the selected index. </summary>
        public int SelectedIndex {
            get { return listBox1.SelectedIndex; }
            // Clamps the index to the range -1 to Count-1. For example, with 5 rows, 7 becomes 4;
            // with an empty list, any value becomes -1.
            set {
                if (value < -1)
                    value = -1;
                if (value >= listBox1.Items.Count)
                    value = listBox1.Items.Count - 1;
                listBox1.SelectedIndex = value;
            }
        }

        /// <summary> Gets the suggested index, selects it, and returns it.
        /// </summary>
        public String Suggest(String s) {
            // The setter clamps whatever index the match returns.
            SelectedIndex = SWUtility.AutoMatch(items, s);

            return SelectedItem;
        }


        /// <summary> Performs autocomplete movement given a certain key. </summary>
        public void MoveKey(Keys k) {
            switch (k) {
            case Keys.Up:
                SelectedIndex--;
                return;
            case Keys.Down:
                SelectedIndex++;
                return;
            case Keys.PageUp:
                // Moves by one page of visible rows. For example, a height of 173 with an item
                // height of 13 gives 13 rows.
                SelectedIndex -= listBox1.Height / listBox1.ItemHeight;
                return;
            case Keys.PageDown:
                SelectedIndex += listBox1.Height / listBox1.ItemHeight;
                return;
            case Keys.Home:
                SelectedIndex = 0;
                return;
            case Keys.End:
                // Other keys are ignored.
                SelectedIndex = listBox1.Items.Count - 1;
                return;
            }
        }


        /// <summary>
        /// Handles a double-click on the form's own surface outside the list box.
        /// </summary>
        private void HDblClicked(object sender, EventArgs e) {
            OnStringSelected();
        }
    }
}
