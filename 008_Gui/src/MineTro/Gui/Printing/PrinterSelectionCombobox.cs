/*
 * A drop-down list of the installed printers, with the default printer placed first. After
 * LoadData fills it, picking an item updates SelectedPrinterSettings. That setter in turn sets
 * SelectedPrinter, so each property raises its own change event. The list is also widened to fit
 * the longest printer name.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NMUtils = MineTro.Utils;

namespace MineTro.GUI.Printing {
    public class PrinterSelectionCombobox : ComboBox {
        public PrinterSelectionCombobox() {
            InitializeComponent();
            // DropDownList only lets the user pick an existing entry; free text is not allowed.
            DropDownStyle = ComboBoxStyle.DropDownList;
        }

        /// <summary>
        /// Must be called before the selection events work, because this is where the handler is
        /// attached and the display member is set. In the designer it does nothing, so no printers
        /// are queried.
        /// </summary>
        public void LoadData() {
            if (DesignMode) return;
            string maxname = "";
            foreach (string printerName in System.Drawing.Printing.PrinterSettings.InstalledPrinters) {
                System.Drawing.Printing.PrinterSettings printerSettings = new System.Drawing.Printing.PrinterSettings();
                printerSettings.PrinterName = printerName;
                // The default printer is removed first, if present, and then inserted at index 0,
                // so it always ends up at the top.
                if (printerSettings.IsDefaultPrinter) {
                    if (Items.Contains(printerSettings)) {
                        Items.Remove(printerSettings);
                    }
                    Items.Insert(0, printerSettings);
                } else if (!Items.Contains(printerSettings)) {
                    Items.Add(printerSettings);
                }

                // Picks the longest name by character count, not by drawn width.
                if (printerSettings.PrinterName.Length > maxname.Length) {
                    maxname = printerSettings.PrinterName;
                }
            }
            this.SelectedIndexChanged += new System.EventHandler(PrinterSelectionCombobox_SelectedIndexChanged);
            this.DisplayMember = "PrinterName";

            // A throwaway 1x1 bitmap supplies a Graphics object for measuring text with the
            // control's font. 20 pixels are added on top of the measured width.
            using (Bitmap bmp = new Bitmap(1, 1)) {
                using (Graphics g = Graphics.FromImage(bmp)) {
                    this.DropDownWidth = (int)g.MeasureString(maxname, this.Font).Width + 20;
                }
            }
        }

        void PrinterSelectionCombobox_SelectedIndexChanged(object sender, EventArgs e) {
            int index = this.SelectedIndex;
            // -1 means nothing is selected, so the stored settings stay as they were.
            if (index != -1) {
                SelectedPrinterSettings = (System.Drawing.Printing.PrinterSettings)this.Items[index];
            }
        }

        #region SelectedPrinter
        private string _selectedPrinter;

        public event EventHandler<NMUtils.GenericEventArgs<string>> SelectedPrinterChanged;
        public virtual string SelectedPrinter {
            get {
                return _selectedPrinter;
            }
            // This setter only stores the name and raises the event; it does not change which
            // combo item is selected.
            set {
                if (System.Object.Equals(_selectedPrinter, value)) {
                    return;
                }
                _selectedPrinter = value;
                OnSelectedPrinterChanged(new NMUtils.GenericEventArgs<string>(value));
            }
        }

        protected virtual void OnSelectedPrinterChanged(NMUtils.GenericEventArgs<string> e) {
            if (SelectedPrinterChanged != null) {
                SelectedPrinterChanged(this, e);
            }
        }
        #endregion SelectedPrinter

        #region SelectedPrinterSettings
        private System.Drawing.Printing.PrinterSettings _selectedPrinterSettings;

        public event EventHandler<MineTro.Utils.GenericEventArgs<System.Drawing.Printing.PrinterSettings>> SelectedPrinterSettingsChanged;
        public virtual System.Drawing.Printing.PrinterSettings SelectedPrinterSettings {
            get {
                return _selectedPrinterSettings;
            }
            set {
                if (System.Object.Equals(_selectedPrinterSettings, value)) {
                    return;
                }
                // The name is updated before SelectedPrinterSettingsChanged is raised, so
                // SelectedPrinterChanged (if the name differs) fires first.
                _selectedPrinterSettings = value;
                SelectedPrinter = _selectedPrinterSettings.PrinterName;
                OnSelectedPrinterSettingsChanged(new MineTro.Utils.GenericEventArgs<System.Drawing.Printing.PrinterSettings>(value));
            }
        }

        protected virtual void OnSelectedPrinterSettingsChanged(MineTro.Utils.GenericEventArgs<System.Drawing.Printing.PrinterSettings> e) {
            if (SelectedPrinterSettingsChanged != null) {
                SelectedPrinterSettingsChanged(this, e);
            }
        }
        #endregion SelectedPrinterSettings
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components = null;

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }
    }
}
