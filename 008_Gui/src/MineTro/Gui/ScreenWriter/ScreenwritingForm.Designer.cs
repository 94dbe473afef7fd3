using System;
using System.Drawing;

namespace MineTro.GUI.ScreenWriter
{
    partial class ScreenwritingForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.swView1 = new MineTro.GUI.ScreenWriter.SWView();
            this.SuspendLayout();
            // 
            // swView1
            // 
            this.swView1.AllowDrop = true;
            this.swView1.AutoScrollMinSize = new System.Drawing.Size(816, 1056);
            this.swView1.BackColor = System.Drawing.Color.LightGray;
            this.swView1.CaretVisible = false;
            this.swView1.ClientBackColor = System.Drawing.Color.Empty;
            this.swView1.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.swView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.swView1.DocumentMap = null;
            this.swView1.HighlightColor = System.Drawing.SystemColors.Highlight;
            this.swView1.IsKeyNavigate = false;
            this.swView1.IsMouseScroll = false;
            this.swView1.LineWidth = 265F;
            this.swView1.Location = new System.Drawing.Point(0, 0);
            this.swView1.MinimumSize = new System.Drawing.Size(34, 34);
            this.swView1.Name = "swView1";
            this.swView1.PageUnit = System.Drawing.GraphicsUnit.Display;
            this.swView1.ScreenWritingMode = true;
            this.swView1.SelectionStyle = MineTro.GUI.ScreenWriter.SWStyle.Action;
            this.swView1.Size = new System.Drawing.Size(284, 264);
            this.swView1.TabIndex = 0;
            // 
            // ScreenwritingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 264);
            this.Controls.Add(this.swView1);
            this.Name = "ScreenwritingForm";
            this.Text = "ScreenwritingForm";
            this.ResumeLayout(false);

        }

        #endregion

        private SWView swView1;
    }
}
