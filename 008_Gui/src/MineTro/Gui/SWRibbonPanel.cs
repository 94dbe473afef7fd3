/*
 * Connects a DotNetBar ribbon to one SWView at a time, passing undo, redo and element-type choices
 * to the view and reflecting the view's state back into the controls. The TextView setter
 * subscribes to the view's selection, content and selection-style events. Selection and content
 * changes refresh the Tab/Enter labels, and style changes move the combo box to the matching
 * entry. Each combo entry wraps an SWStyle in a nested decorator whose ToString supplies the shown
 * text. The print check box surfaces only as the PrintEnabled property and its change event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using MineTro.GUI.ScreenWriter;
using MineTro.Utils;
using PowerGui.DotNetBar;

namespace MineTro.GUI {
    /// <summary>
    /// A ribbon panel that controls a SWView.
    /// </summary>
    public class SWRibbonPanel : CustomRibbonPanel {
        #region Designer Members

        private IContainer components;
        private RibbonBar ribbonBarEdit;
        private ItemContainer itemContainer1;
        private ButtonItem buttonUndo;
        private ButtonItem buttonRedo;
        private RibbonBar ribbonBarScreenWriter;
        private ItemContainer itemContainer2;
        private ItemContainer itemContainer3;
        /// <summary>
        /// Holds one SWStyleDecorator per SWStyle value, added in the constructor rather than in
        /// the designer code.
        /// </summary>
        private ComboBoxItem comboBoxScriptType;
        private CheckBoxItem checkPrint;
        private ItemContainer itemContainer4;
        private LabelItem labelItem1;
        /// <summary>
        /// Shows the style name the view reports for Tab, written by UpdateUI; labelEnterScript
        /// does the same for Enter.
        /// </summary>
        private LabelItem labelTabScript;
        private LabelItem labelItem3;
        private LabelItem labelEnterScript;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds two ribbon bars: an edit bar with undo and redo stacked vertically, and a script
        /// bar with the combo box and print check box above the two label pairs. Texts and sizes
        /// come from the resource file via ApplyResources.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SWRibbonPanel));
            this.ribbonBarEdit = new RibbonBar();
            this.itemContainer1 = new ItemContainer();
            this.buttonUndo = new ButtonItem();
            this.buttonRedo = new ButtonItem();
            this.ribbonBarScreenWriter = new RibbonBar();
            this.itemContainer2 = new ItemContainer();
            this.itemContainer3 = new ItemContainer();
            this.comboBoxScriptType = new ComboBoxItem();
            this.checkPrint = new CheckBoxItem();
            this.itemContainer4 = new ItemContainer();
            this.labelItem1 = new LabelItem();
            this.labelTabScript = new LabelItem();
            this.labelItem3 = new LabelItem();
            this.labelEnterScript = new LabelItem();
            this.SuspendLayout();
            // 
            // ribbonBarEdit
            // 
            this.ribbonBarEdit.AccessibleDescription = null;
            this.ribbonBarEdit.AccessibleName = null;
            resources.ApplyResources(this.ribbonBarEdit, "ribbonBarEdit");
            this.ribbonBarEdit.AutoOverflowEnabled = true;
            this.ribbonBarEdit.BackgroundImage = null;
            this.ribbonBarEdit.Font = null;
            this.ribbonBarEdit.Items.AddRange(new BaseItem[] {
                this.itemContainer1});
            this.ribbonBarEdit.LicenseKey = "00000000-0000-0000-0000-000000000000";
            this.ribbonBarEdit.Name = "ribbonBarEdit";
            this.ribbonBarEdit.Style = eDotNetBarStyle.Office2007;
            // 
            // itemContainer1
            // 
            this.itemContainer1.LayoutOrientation = eOrientation.Vertical;
            this.itemContainer1.MinimumSize = new Size(0, 0);
            this.itemContainer1.Name = "itemContainer1";
            this.itemContainer1.SubItems.AddRange(new BaseItem[] {
                this.buttonUndo,
                this.buttonRedo});
            resources.ApplyResources(this.itemContainer1, "itemContainer1");
            // 
            // buttonUndo
            // 
            this.buttonUndo.Image = BaseImage.Edit_Undo;
            this.buttonUndo.Name = "buttonUndo";
            resources.ApplyResources(this.buttonUndo, "buttonUndo");
            this.buttonUndo.Click += new EventHandler(this.buttonUndo_Click);
            // 
            // buttonRedo
            // 
            this.buttonRedo.Image = BaseImage.Edit_Redo;
            this.buttonRedo.Name = "buttonRedo";
            resources.ApplyResources(this.buttonRedo, "buttonRedo");
            this.buttonRedo.Click += new EventHandler(this.buttonRedo_Click);
            // 
            // ribbonBarScreenWriter
            // 
            this.ribbonBarScreenWriter.AccessibleDescription = null;
            this.ribbonBarScreenWriter.AccessibleName = null;
            resources.ApplyResources(this.ribbonBarScreenWriter, "ribbonBarScreenWriter");
            this.ribbonBarScreenWriter.AutoOverflowEnabled = true;
            this.ribbonBarScreenWriter.BackgroundImage = null;
            this.ribbonBarScreenWriter.Font = null;
            this.ribbonBarScreenWriter.Items.AddRange(new BaseItem[] {
                this.itemContainer2});
            this.ribbonBarScreenWriter.LicenseKey = "00000000-0000-0000-0000-000000000000";
            this.ribbonBarScreenWriter.Name = "ribbonBarScreenWriter";
            this.ribbonBarScreenWriter.Style = eDotNetBarStyle.Office2007;
            // 
            // itemContainer2
            // 
            this.itemContainer2.LayoutOrientation = eOrientation.Vertical;
            this.itemContainer2.MinimumSize = new Size(0, 0);
            this.itemContainer2.Name = "itemContainer2";
            this.itemContainer2.SubItems.AddRange(new BaseItem[] {
                this.itemContainer3,
                this.itemContainer4});
            resources.ApplyResources(this.itemContainer2, "itemContainer2");
            // 
            // itemContainer3
            // 
            this.itemContainer3.MinimumSize = new Size(0, 0);
            this.itemContainer3.Name = "itemContainer3";
            this.itemContainer3.SubItems.AddRange(new BaseItem[] {
                this.comboBoxScriptType,
                this.checkPrint});
            resources.ApplyResources(this.itemContainer3, "itemContainer3");
            // 
            // comboBoxScriptType
            // 
            this.comboBoxScriptType.ComboWidth = 120;
            this.comboBoxScriptType.ItemHeight = 12;
            this.comboBoxScriptType.Name = "comboBoxScriptType";
            resources.ApplyResources(this.comboBoxScriptType, "comboBoxScriptType");
            // 
            // checkPrint
            // 
            this.checkPrint.Name = "checkPrint";
            resources.ApplyResources(this.checkPrint, "checkPrint");
            // 
            // itemContainer4
            // 
            this.itemContainer4.MinimumSize = new Size(0, 0);
            this.itemContainer4.Name = "itemContainer4";
            this.itemContainer4.SubItems.AddRange(new BaseItem[] {
                this.labelItem1,
                this.labelTabScript,
                this.labelItem3,
                this.labelEnterScript});
            resources.ApplyResources(this.itemContainer4, "itemContainer4");
            // 
            // labelItem1
            // 
            this.labelItem1.BorderType = eBorderType.None;
            this.labelItem1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelItem1.Name = "labelItem1";
            resources.ApplyResources(this.labelItem1, "labelItem1");
            // 
            // labelTabScript
            // 
            this.labelTabScript.BorderType = eBorderType.None;
            this.labelTabScript.Name = "labelTabScript";
            resources.ApplyResources(this.labelTabScript, "labelTabScript");
            this.labelTabScript.Width = 100;
            // 
            // labelItem3
            // 
            this.labelItem3.BorderType = eBorderType.None;
            this.labelItem3.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelItem3.Name = "labelItem3";
            resources.ApplyResources(this.labelItem3, "labelItem3");
            // 
            // labelEnterScript
            // 
            this.labelEnterScript.BorderType = eBorderType.None;
            this.labelEnterScript.Name = "labelEnterScript";
            resources.ApplyResources(this.labelEnterScript, "labelEnterScript");
            this.labelEnterScript.Width = 100;
            // 
            // SWRibbonPanel
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.ribbonBarScreenWriter);
            this.Controls.Add(this.ribbonBarEdit);
            this.Font = null;
            this.Name = "SWRibbonPanel";
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// The text view controlled by this panel.
        /// </summary>
        private SWView _textView;

        private Dictionary<SWStyle, string> comboItems = new Dictionary<SWStyle, string>();

        /// <summary>
        /// Create a new SWRibbonPanel.
        /// </summary>
        public SWRibbonPanel() {
            // Must run first, since every later statement uses controls created there.
            InitializeComponent();

            // Adds entries in enum declaration order, so combo index i matches the i-th value from
            // Enum.GetValues.
            foreach (SWStyle style in Enum.GetValues(typeof(SWStyle))) {
                comboBoxScriptType.Items.Add(new SWStyleDecorator(style));
            }
            // Runs before SelectedValueChanged is subscribed and while no view is set, so the
            // initial General selection reaches no view.
            SelectStyle(SWStyle.General);

            checkPrint.CheckedChanged += new CheckBoxChangeEventHandler(checkPrint_CheckedChanged);

            // Keeps the current point size but switches to a monospace family, so entries are
            // drawn in fixed-width characters.
            comboBoxScriptType.ComboBoxEx.Font = new Font(FontFamily.GenericMonospace, comboBoxScriptType.ComboBoxEx.Font.SizeInPoints);
            comboBoxScriptType.ComboBoxEx.DropDownWidth = 160;
            comboBoxScriptType.ComboBoxEx.SelectedValueChanged += new EventHandler(ComboBoxEx_SelectedValueChanged);
        }

        /// <summary>
        /// Applies the selected style to the text view.
        /// </summary>
        private void ComboBoxEx_SelectedValueChanged(object sender, EventArgs e) {
            // Items are only ever SWStyleDecorator instances, but the type test also rejects a
            // cleared selection.
            if (comboBoxScriptType.SelectedItem != null && comboBoxScriptType.SelectedItem is SWStyleDecorator) {
                SWStyleDecorator decorator = comboBoxScriptType.SelectedItem as SWStyleDecorator;
                // Assigns only when the style differs. When a style change from the view moves the
                // combo through SelectStyle, the event fires back here with the view's own style,
                // and this check stops it being applied again.
                if (_textView != null && _textView.SelectionStyle != decorator.Style) {
                    _textView.SelectionStyle = decorator.Style;
                }
            }
        }

        /// <summary>
        /// Reports the box's new state to listeners whenever the user or code toggles it.
        /// </summary>
        private void checkPrint_CheckedChanged(object sender, CheckBoxChangeEventArgs e) {
            if (PrintEnabledChanged != null) {
                PrintEnabledChanged(this, new GenericEventArgs<bool>(checkPrint.Checked));
            }
        }

        /// <summary>
        /// Sets the main text view.  This hooks up undo/redo,
        /// the combobox and selection styles.
        /// </summary>
        public SWView TextView {
            get { return _textView; }
            set {
                // Returning on the same view stops handlers from being subscribed a second time.
                if (this._textView == value)
                    return;

                // Detaches the old view first so it no longer drives this panel's labels or combo
                // box.
                if (this._textView != null)
                    UnhookTextViewEvents();

                this._textView = value;

                // Labels and combo box are not refreshed here; they update on the new view's next
                // selection, content or style event.
                if (this._textView != null)
                    HookUpTextViewEvents();
            }
        }

        /// <summary>
        /// Fires when PrintEnabled changes.
        /// </summary>
        public event EventHandler<GenericEventArgs<bool>> PrintEnabledChanged;

        /// <summary>
        /// Gets or sets if printing is enabled.
        /// </summary>
        public bool PrintEnabled {
            get {
                return checkPrint.Checked;
            }
            set {
                // Firing only on a real change keeps repeated assignments of the same value
                // silent.
                if (PrintEnabled != value) {
                    checkPrint.CheckedChanged -= checkPrint_CheckedChanged;
                    checkPrint.Checked = value;
                    checkPrint.CheckedChanged += checkPrint_CheckedChanged;
                    if (PrintEnabledChanged != null) {
                        PrintEnabledChanged(this, new GenericEventArgs<bool>(value));
                    }
                }
            }
        }

        #region Private Members

        /// <summary>
        /// Unhook events of the current text view.
        /// </summary>
        private void UnhookTextViewEvents() {
            // Removes exactly the three subscriptions HookUpTextViewEvents adds, including the
            // content handler that shares the selection method.
            _textView.SelectionChanged -= _textView_SelectionChanged;
            _textView.DocumentContentChanged -= _textView_SelectionChanged;
            _textView.SelectionStyleChanged -= _textView_SelectionStyleChanged;
        }

        /// <summary>
        /// Hook up events to the text view.
        /// </summary>
        public void HookUpTextViewEvents() {
            _textView.SelectionChanged += _textView_SelectionChanged;
            // Routes content edits to the same handler as selection moves, so the Tab/Enter labels
            // also refresh after typing.
            _textView.DocumentContentChanged += _textView_SelectionChanged;
            _textView.SelectionStyleChanged += _textView_SelectionStyleChanged;
        }

        /// <summary>
        /// The style of the selected text has changed.
        /// </summary>
        private void _textView_SelectionStyleChanged(object sender, GenericEventArgs<SWStyle> e) {
            SWStyle st = e.Value;
            SelectStyle(st);
        }

        /// <summary>
        /// Selects a style in comboBoxScriptType.
        /// </summary>
        private void SelectStyle(SWStyle style) {
            // Searches linearly for the entry whose Style matches. If none matches, the selection
            // is left unchanged.
            for (int i = 0; i < comboBoxScriptType.Items.Count; i++) {
                if (comboBoxScriptType.Items[i] is SWStyleDecorator) {
                    if ((comboBoxScriptType.Items[i] as SWStyleDecorator).Style == style) {
                        // Leaves an already selected entry alone, so no SelectedValueChanged is
                        // raised.
                        if (comboBoxScriptType.SelectedIndex == i)
                            break;
                        comboBoxScriptType.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        private void _textView_SelectionChanged(object sender, EventArgs e) {
            UpdateUI();
        }

        /// <summary>
        /// Updates the labels showing the next styles.
        /// </summary>
        private void UpdateUI() {
            string tab, enter;
            // Relies on _textView being non-null. This holds because the method is reached only
            // through handlers attached while a view is set.
            this._textView.GetNextStylesName(out tab, out enter);
            labelTabScript.Text = tab;
            labelEnterScript.Text = enter;
        }

        private void buttonUndo_Click(object sender, EventArgs e) {
            // Does nothing while no view is attached.
            if (_textView != null)
                _textView.Undo();
        }

        private void buttonRedo_Click(object sender, EventArgs e) {
            if (_textView != null)
                _textView.Redo();
        }
        #endregion

        /// <summary>
        /// A decorator for SWStyle enumeration.
        /// </summary>
        private class SWStyleDecorator {
            /// <summary>
            /// A dictionary converting a style to a pretty string.
            /// </summary>
            private static Dictionary<SWStyle, string> styleDictionary;

            /// <summary>
            /// The decorated style.
            /// </summary>
            private SWStyle _value;

            /// <summary>
            /// Create a new SWStyleDecorator.
            /// </summary>
            public SWStyleDecorator(SWStyle value) {
                // The static dictionary is built once, on the first construction, and then shared
                // by all instances.
                if (styleDictionary == null)
                    InitStyleDictionary();

                _value = value;
            }

            /// <summary>
            /// Initializes the style dictionary.
            /// </summary>
            private static void InitStyleDictionary() {
                styleDictionary = new Dictionary<SWStyle, string>();
                // Each text is a one-letter code in parentheses followed by the localized name.
                // For example, Shot uses H, so it reads "(H) " plus MsgStr.Shot.
                styleDictionary[SWStyle.Scene] = String.Format("(S) {0}", MsgStr.Scene);
                styleDictionary[SWStyle.Action] = String.Format("(A) {0}", MsgStr.Action);
                styleDictionary[SWStyle.CharacterName] = String.Format("(C) {0}", MsgStr.CharacterName);
                styleDictionary[SWStyle.Parenthetical] = String.Format("(P) {0}", MsgStr.Parenthetical);
                styleDictionary[SWStyle.Dialogue] = String.Format("(D) {0}", MsgStr.Dialogue);
                styleDictionary[SWStyle.Transition] = String.Format("(T) {0}", MsgStr.Transition);
                styleDictionary[SWStyle.Shot] = String.Format("(H) {0}", MsgStr.Shot);
                styleDictionary[SWStyle.Title] = String.Format("(I) {0}", MsgStr.Title);
                styleDictionary[SWStyle.General] = String.Format("(G) {0}", MsgStr.General);
            }

            /// <summary>
            /// Gets the decorated style value.
            /// </summary>
            public SWStyle Style {
                get { return this._value; }
                set {
                    if (this._value == value)
                        return;

                    this._value = value;
                }
            }

            /// <summary>
            /// Supplies the combo box's display text. It throws KeyNotFoundException for any
            /// SWStyle value not among the nine entries added in InitStyleDictionary.
            /// </summary>
            public override string ToString() {
                return styleDictionary[Style];
            }
        }
    }
}
