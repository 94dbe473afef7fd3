/*
 * Links a list of a map node's hyperlinks to an editor for a single link, with add and remove
 * buttons beside the list. Init must run once after construction and before EditHyperlinks,
 * because it creates the list control that every other method uses. Picking a link in the list
 * loads it into the editor. When the editor reports a change, the edited copy is swapped into the
 * node's collection. Default colours are read from the node's document on each EditHyperlinks
 * call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MineTro.Utils;
using MineTro.Data;
namespace MineTro.GUI
{
    public class HyperlinkSettingsControl : UserControl
    {
        /// <summary>
        /// Set only by EditHyperlinks when it is given a non-null branch, and null until then, so
        /// the add button does nothing before a node has been given.
        /// </summary>
        NMMapBranch _branch;
        HyperlinkListControl listControl;

        private System.ComponentModel.IContainer components = null;
        private HyperlinkEditControl hyperlinkEditControl1;
        private System.Windows.Forms.Panel panelTop;
        private System.Windows.Forms.Panel panelHyperlinkListPlaceHolder;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button buttonRemoveLink;
        private System.Windows.Forms.Button buttonAddLink;

        public HyperlinkSettingsControl()
        {
            InitializeComponent();
            
        }

        public void Init()
        {
            // setup listControl
            listControl = new HyperlinkListControl();
            // The placeholder panel starts hidden in the designer layout and is shown only once
            // the list has been placed inside it.
            this.panelHyperlinkListPlaceHolder.Controls.Add(listControl);
            listControl.Dock = DockStyle.Fill;
            panelHyperlinkListPlaceHolder.Visible = true;
            listControl.BringToFront();
            listControl.SelectedHyperlinkChanged += new EventHandler<GenericEventArgs<NMHyperlink>>(listControl_SelectedHyperlinkChanged);

            this.hyperlinkEditControl1.ContentHasChangedChanged += new EventHandler<GenericEventArgs<bool>>(hyperlinkEditControl1_HasChangedChanged);
            hyperlinkEditControl1.Enabled = false;
        }

        /// <summary>
        /// Runs when the editor's changed flag flips, and only a flip to true triggers a swap, so a
        /// flip back to false leaves the collection alone.
        /// </summary>
        private void hyperlinkEditControl1_HasChangedChanged(object sender, GenericEventArgs<bool> e)
        {
            // should we update the existing link?
            if (e.Value == true)
                ExchangeLink(listControl.SelectedHyperlink, hyperlinkEditControl1.GetChangedHyperlinkAsNew());
        }

        /// <summary>
        /// Finds the old link by reference, because the object casts bypass any == overload on
        /// NMHyperlink. If the link is not found, i stays -1 and nothing changes. For example, with
        /// links [A, B, C] and old = B, i becomes 1 and the result is [A, newLink, C].
        /// </summary>
        private void ExchangeLink(NMHyperlink old, NMHyperlink newLink)
        {
            int i = -1;
            for (int j = 0; j < _branch.Hyperlinks.Count; j++)
            {
                if ((System.Object)(_branch.Hyperlinks[j]) == (System.Object)(old))
                {
                    i = j;
                    break;
                }
            }

            if (i != -1)
            {
                listControl.BeginUpdate();

                _branch.Hyperlinks.RemoveAt(i);
                _branch.Hyperlinks.Insert(i, newLink);
                // Reselecting the inserted object keeps the list pointing at a link that is still
                // in the collection instead of the removed one.
                listControl.SelectedHyperlink = newLink;

                listControl.EndUpdating();
            }
        }

        private void listControl_SelectedHyperlinkChanged(object sender, GenericEventArgs<NMHyperlink> e)
        {
            hyperlinkEditControl1.SelectHyperlink(e.Value);
        }

        
        public void EditHyperlinks(NMMapBranch branch, NMHyperlink selectedLink)
        {
            
            if (branch != null)
            {
                _branch = branch;
                // With no link given, the last one is chosen: three links give index 2. A node
                // with no links leaves the selection null.
                if (selectedLink == null && _branch.Hyperlinks.Count > 0) 
                    selectedLink = _branch.Hyperlinks[_branch.Hyperlinks.Count - 1];

                MineTro.Data.NMMapsDoc doc = branch.Map.Document;

                // initialize default colors for hyperlinks
                hyperlinkEditControl1.DefaultFileColor = doc.HyperlinkFileImageDefaultColor();
                hyperlinkEditControl1.DefaultMailColor = doc.HyperlinkMailImageDefaultColor();
                hyperlinkEditControl1.DefaultMinetroDocumentFileColor = doc.HyperlinkNMFileImageDefaultColor();
                hyperlinkEditControl1.DefaultMinetroDocumentUrlColor = doc.HyperlinkNMURLImageDefaultColor();
                hyperlinkEditControl1.DefaultUrlColor = doc.HyperlinkURLImageDefaultColor();
                
                InitializeFromBranch(branch, selectedLink);
            }
            
        }

        private void InitializeFromBranch(NMMapBranch branch, NMHyperlink selectedLink)
        {
            // The branch is loaded into the list before the selection is set, so the chosen link
            // is already among the listed ones.
            listControl.EditBranch(branch);
            listControl.SelectedHyperlink = selectedLink;
        }

        private void buttonAddLink_Click(object sender, EventArgs e)
        {
            if (_branch != null)
            {
                // The new link is made through the branch with FTP_URL type and null values, then
                // selected so it shows in the editor.
                NMHyperlink h = _branch.CreateHyperlink(NMHyperlinkLinkType.Url, null, null, null,null);
                listControl.SelectedHyperlink = h;

            }
        }

        private void buttonRemoveLink_Click(object sender, EventArgs e)
        {
            NMHyperlink link = listControl.SelectedHyperlink;
            if (link != null)
            {
                // The Contains check removes the link only when it belongs to the current node.
                if (_branch.Hyperlinks.Contains(link))
                {
                    _branch.Hyperlinks.Remove(link);
                }
                link = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The top panel is 138 high and holds the list placeholder plus a 30-wide button strip
        /// docked right. The editor sits below it, starting at y 138.
        /// </summary>
        private void InitializeComponent()
        {
            this.hyperlinkEditControl1 = new HyperlinkEditControl();
            this.panelTop = new System.Windows.Forms.Panel();
            this.panelHyperlinkListPlaceHolder = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonRemoveLink = new System.Windows.Forms.Button();
            this.buttonAddLink = new System.Windows.Forms.Button();
            this.panelTop.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // hyperlinkEditControl1
            // 
            this.hyperlinkEditControl1.AutoSize = true;
            this.hyperlinkEditControl1.DefaultFileColor = System.Drawing.Color.Empty;
            this.hyperlinkEditControl1.DefaultMailColor = System.Drawing.Color.Empty;
            this.hyperlinkEditControl1.DefaultMinetroDocumentFileColor = System.Drawing.Color.Empty;
            this.hyperlinkEditControl1.DefaultMinetroDocumentUrlColor = System.Drawing.Color.Empty;
            this.hyperlinkEditControl1.DefaultUrlColor = System.Drawing.Color.Empty;
            this.hyperlinkEditControl1.Location = new System.Drawing.Point(0, 138);
            this.hyperlinkEditControl1.Name = "hyperlinkEditControl1";
            this.hyperlinkEditControl1.Size = new System.Drawing.Size(489, 203);
            this.hyperlinkEditControl1.TabIndex = 0;
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.panelHyperlinkListPlaceHolder);
            this.panelTop.Controls.Add(this.panel1);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(492, 138);
            this.panelTop.TabIndex = 4;
            // 
            // panelHyperlinkListPlaceHolder
            // 
            this.panelHyperlinkListPlaceHolder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelHyperlinkListPlaceHolder.Location = new System.Drawing.Point(0, 0);
            this.panelHyperlinkListPlaceHolder.Name = "panelHyperlinkListPlaceHolder";
            this.panelHyperlinkListPlaceHolder.Size = new System.Drawing.Size(462, 138);
            this.panelHyperlinkListPlaceHolder.TabIndex = 4;
            this.panelHyperlinkListPlaceHolder.Visible = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonRemoveLink);
            this.panel1.Controls.Add(this.buttonAddLink);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(462, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(30, 138);
            this.panel1.TabIndex = 7;
            // 
            // buttonRemoveLink
            // 
            this.buttonRemoveLink.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonRemoveLink.Location = new System.Drawing.Point(5, 43);
            this.buttonRemoveLink.Name = "buttonRemoveLink";
            this.buttonRemoveLink.Size = new System.Drawing.Size(20, 23);
            this.buttonRemoveLink.TabIndex = 8;
            this.buttonRemoveLink.Text = "-";
            this.buttonRemoveLink.UseVisualStyleBackColor = true;
            this.buttonRemoveLink.Click += new System.EventHandler(this.buttonRemoveLink_Click);
            // 
            // buttonAddLink
            // 
            this.buttonAddLink.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonAddLink.Location = new System.Drawing.Point(5, 72);
            this.buttonAddLink.Name = "buttonAddLink";
            this.buttonAddLink.Size = new System.Drawing.Size(20, 23);
            this.buttonAddLink.TabIndex = 7;
            this.buttonAddLink.Text = "+";
            this.buttonAddLink.UseVisualStyleBackColor = true;
            this.buttonAddLink.Click += new System.EventHandler(this.buttonAddLink_Click);
            // 
            // HyperlinkSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.hyperlinkEditControl1);
            this.Controls.Add(this.panelTop);
            this.Name = "HyperlinkSettingsControl";
            this.Size = new System.Drawing.Size(492, 344);
            this.panelTop.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
