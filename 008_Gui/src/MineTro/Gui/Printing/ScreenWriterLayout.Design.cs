/*
 * Designer half of the settings panel: InitializeComponent builds six checkboxes, nests three of
 * them in pMindMapSettings so that one Enabled switch greys them together, takes text and layout
 * from the resources, and wires only checkIncludeMindMap to HIncludeMindMapTextChanged.
 */
using System;

namespace MineTro.GUI.Printing
{
	partial class ScreenWriterLayout : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			// InitializeComponent never assigns components, so it can be null here.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScreenWriterLayout));
            this.checkIncludeMindMap = new System.Windows.Forms.CheckBox();
            this.checkIncBranchNote = new System.Windows.Forms.CheckBox();
            this.checkIncAttachedTextGr = new System.Windows.Forms.CheckBox();
            this.checkIncBranchWithoutScr = new System.Windows.Forms.CheckBox();
            this.checkIncludeHiddenBr = new System.Windows.Forms.CheckBox();
            this.checkIncAllScr = new System.Windows.Forms.CheckBox();
            this.pMindMapSettings = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.pMindMapSettings.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkIncludeMindMap
            // 
            resources.ApplyResources(this.checkIncludeMindMap, "checkIncludeMindMap");
            this.checkIncludeMindMap.Name = "checkIncludeMindMap";
            this.checkIncludeMindMap.CheckedChanged += new System.EventHandler(this.HIncludeMindMapTextChanged);
            // 
            // checkIncBranchNote
            // 
            resources.ApplyResources(this.checkIncBranchNote, "checkIncBranchNote");
            this.checkIncBranchNote.Name = "checkIncBranchNote";
            // 
            // checkIncAttachedTextGr
            // 
            resources.ApplyResources(this.checkIncAttachedTextGr, "checkIncAttachedTextGr");
            this.checkIncAttachedTextGr.Name = "checkIncAttachedTextGr";
            // 
            // checkIncBranchWithoutScr
            // 
            resources.ApplyResources(this.checkIncBranchWithoutScr, "checkIncBranchWithoutScr");
            this.checkIncBranchWithoutScr.Name = "checkIncBranchWithoutScr";
            // 
            // checkIncludeHiddenBr
            // 
            resources.ApplyResources(this.checkIncludeHiddenBr, "checkIncludeHiddenBr");
            this.checkIncludeHiddenBr.Name = "checkIncludeHiddenBr";
            // 
            // checkIncAllScr
            // 
            resources.ApplyResources(this.checkIncAllScr, "checkIncAllScr");
            this.checkIncAllScr.Name = "checkIncAllScr";
            // 
            // pMindMapSettings
            // 
            resources.ApplyResources(this.pMindMapSettings, "pMindMapSettings");
            this.pMindMapSettings.Controls.Add(this.checkIncBranchWithoutScr);
            this.pMindMapSettings.Controls.Add(this.checkIncAttachedTextGr);
            this.pMindMapSettings.Controls.Add(this.checkIncBranchNote);
            this.pMindMapSettings.Name = "pMindMapSettings";
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Controls.Add(this.label2);
            this.panel3.Name = "panel3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // ScreenWriterLayout
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.pMindMapSettings);
            this.Controls.Add(this.checkIncAllScr);
            this.Controls.Add(this.checkIncludeHiddenBr);
            this.Controls.Add(this.checkIncludeMindMap);
            this.MinimumSize = new System.Drawing.Size(513, 271);
            this.Name = "ScreenWriterLayout";
            this.pMindMapSettings.ResumeLayout(false);
            this.pMindMapSettings.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.CheckBox checkIncludeMindMap;
		private System.Windows.Forms.CheckBox checkIncBranchNote;
		private System.Windows.Forms.CheckBox checkIncAttachedTextGr;
		private System.Windows.Forms.CheckBox checkIncBranchWithoutScr;
		private System.Windows.Forms.CheckBox checkIncludeHiddenBr;
		private System.Windows.Forms.CheckBox checkIncAllScr;
		private System.Windows.Forms.Panel pMindMapSettings;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Label label2;
	}
}
