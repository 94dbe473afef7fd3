/*
 * Modal form that lists every map of a document as a ticked item, lets the user untick maps, and
 * offers a choice to export the map background. The constructor fills the list once from the
 * document. Clicking Export reads the ticked items in list order, stores them for MapsToExport,
 * copies saveFileDialog.FileName into TargetFilePath and closes the form with OK. The background
 * checkbox is data-bound to a user setting, and OnClosing saves that setting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using MineTro.Data;
using DevComponents.DotNetBar;

namespace MineTro.GUI.ImportExports
{
    public class PdfExportDialog : DevComponents.DotNetBar.Office2007Form
    {
        private NMMapsDoc _document;
        private string _targetFilepath;
        /// <summary>
        /// Null until Export is clicked, so a cancelled dialog leaves MapsToExport null.
        /// </summary>
        private NMMap[] _maps2Export;

        private System.ComponentModel.IContainer components = null;
        private DevComponents.DotNetBar.ItemPanel itemPanel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonExport;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.CheckBox checkBoxExportMapBackground;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;

        public PdfExportDialog(NMMapsDoc document)
        {
            InitializeComponent();
            _document = document;
            UpdateUI();
        }


        protected override void OnClosing(CancelEventArgs e)
        {
            // Saves the setting bound to the background checkbox, whether the dialog was accepted
            // or cancelled.
            Properties.Settings.Default.Save();

            base.OnClosing(e);
        }

        /// <summary>
        /// Does nothing for a null document, which leaves the list empty. Every map starts ticked
        /// and keeps its NMMap in Tag for buttonExport_Click.
        /// </summary>
        private void UpdateUI()
        {
            if (_document != null)
            {
                itemPanel1.Items.Clear();
                foreach (NMMap map in _document.Maps)
                {
                    CheckBoxItem cbItemMap = new CheckBoxItem();
                    cbItemMap.Text = map.GetUserName();
                    cbItemMap.Cursor = System.Windows.Forms.Cursors.Hand;
                    cbItemMap.Tag = map;
                    cbItemMap.Checked = true;
                    itemPanel1.Items.Add(cbItemMap);
                }
            }
        }

        public bool ExportMapBackground
        {
            get
            {
                return checkBoxExportMapBackground.Checked;
            }
            set
            {
                checkBoxExportMapBackground.Checked = value;
            }
        }

        public String TargetFilePath
        {
            get
            {
                return _targetFilepath;
            }
            set
            {
                if (_targetFilepath != value)
                {
                    _targetFilepath = value;
                }
            }
        }

        public NMMap[] MapsToExport
        {
            get
            {
                return _maps2Export;
            }            
        }

        private void buttonExport_Click(object sender, EventArgs e)
        {
            if (saveFileDialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            TargetFilePath = saveFileDialog.FileName;
            // fetch all selected maps
            List<NMMap> maps2Export = new List<NMMap>();
            foreach (CheckBoxItem cbItemMap in itemPanel1.Items)
            {
                  // The Tag test skips items without a map. If nothing is ticked, the result is an
                  // empty array rather than null.
                  if (cbItemMap.Checked && cbItemMap.Tag is NMMap)
                  {
                      maps2Export.Add(cbItemMap.Tag as NMMap);
                  }
            }    
            _maps2Export = maps2Export.ToArray();
            // Setting DialogResult closes a modally shown form and returns OK to the caller.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PdfExportDialog));
            this.itemPanel1 = new DevComponents.DotNetBar.ItemPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonExport = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.checkBoxExportMapBackground = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // itemPanel1
            // 
            resources.ApplyResources(this.itemPanel1, "itemPanel1");
            this.itemPanel1.BackgroundStyle.BackColor = System.Drawing.Color.White;
            this.itemPanel1.BackgroundStyle.BorderBottom = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.itemPanel1.BackgroundStyle.BorderBottomWidth = 1;
            this.itemPanel1.BackgroundStyle.BorderColor = System.Drawing.Color.FromArgb(127, 157, 185);
            this.itemPanel1.BackgroundStyle.BorderLeft = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.itemPanel1.BackgroundStyle.BorderLeftWidth = 1;
            this.itemPanel1.BackgroundStyle.BorderRight = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.itemPanel1.BackgroundStyle.BorderRightWidth = 1;
            this.itemPanel1.BackgroundStyle.BorderTop = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.itemPanel1.BackgroundStyle.BorderTopWidth = 1;
            this.itemPanel1.BackgroundStyle.PaddingBottom = 1;
            this.itemPanel1.BackgroundStyle.PaddingLeft = 1;
            this.itemPanel1.BackgroundStyle.PaddingRight = 1;
            this.itemPanel1.BackgroundStyle.PaddingTop = 1;
            this.itemPanel1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.itemPanel1.EnableDragDrop = true;
            this.itemPanel1.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemPanel1.LicenseKey = "YOUR-DOTNETBAR-LICENSE-KEY";
            this.itemPanel1.Name = "itemPanel1";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // buttonExport
            // 
            resources.ApplyResources(this.buttonExport, "buttonExport");
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.UseVisualStyleBackColor = true;
            this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "pdf";
            resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
            this.saveFileDialog.RestoreDirectory = true;
            // 
            // checkBoxExportMapBackground
            // 
            resources.ApplyResources(this.checkBoxExportMapBackground, "checkBoxExportMapBackground");
            this.checkBoxExportMapBackground.Checked = global::MineTro.GUI.Properties.Settings.Default.PdfExportMapBackground;
            this.checkBoxExportMapBackground.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportMapBackground.DataBindings.Add(new System.Windows.Forms.Binding("Checked", global::MineTro.GUI.Properties.Settings.Default, "PdfExportMapBackground", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.checkBoxExportMapBackground.Name = "checkBoxExportMapBackground";
            this.checkBoxExportMapBackground.UseVisualStyleBackColor = true;
            // 
            // PdfExportDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxExportMapBackground);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.buttonExport);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.itemPanel1);
            this.Name = "PdfExportDialog";
            this.ShowIcon = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
