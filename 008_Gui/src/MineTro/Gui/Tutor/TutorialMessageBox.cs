/*
 * A modal Yes/No dialog that asks whether to open the tutorials. The static query shows it only
 * while the shared window setting allows, and afterwards saves the inverse of the "don't ask
 * again" box back into that setting. The buttons set DialogResult, which closes the modal form so
 * the result can be read after ShowDialog returns. Closing the dialog any other way yields Cancel
 * and leaves the setting unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MineTro.GUI.Tutor
{
	/// <summary>
	/// Asks the user whether to open the tutorials.
	/// </summary>
	public class TutorialMessageBox : DevComponents.DotNetBar.Office2007Form
	{
		private System.ComponentModel.IContainer components;
		private Label label1;
		private CheckBox checkBoxDontAskAgain;
		private DevComponents.DotNetBar.ButtonX buttonXYes;
		private DevComponents.DotNetBar.ButtonX buttonXNo;
		private PictureBox pictureBox1;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TutorialMessageBox));
            this.label1 = new System.Windows.Forms.Label();
            this.checkBoxDontAskAgain = new System.Windows.Forms.CheckBox();
            this.buttonXYes = new DevComponents.DotNetBar.ButtonX();
            this.buttonXNo = new DevComponents.DotNetBar.ButtonX();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(114, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(251, 81);
            this.label1.TabIndex = 0;
            // 
            // checkBoxDontAskAgain
            // 
            this.checkBoxDontAskAgain.AutoSize = true;
            this.checkBoxDontAskAgain.Location = new System.Drawing.Point(132, 105);
            this.checkBoxDontAskAgain.Name = "checkBoxDontAskAgain";
            this.checkBoxDontAskAgain.Size = new System.Drawing.Size(100, 17);
            this.checkBoxDontAskAgain.TabIndex = 3;
            this.checkBoxDontAskAgain.Text = "Don\'t ask again";
            this.checkBoxDontAskAgain.UseVisualStyleBackColor = true;
            // 
            // buttonXYes
            // 
            this.buttonXYes.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.buttonXYes.ColorScheme.DockSiteBackColorGradientAngle = 0;
            this.buttonXYes.Location = new System.Drawing.Point(132, 128);
            this.buttonXYes.Name = "buttonXYes";
            this.buttonXYes.Size = new System.Drawing.Size(75, 23);
            this.buttonXYes.TabIndex = 4;
            this.buttonXYes.Text = "Yes";
            this.buttonXYes.Click += new System.EventHandler(this.buttonXYes_Click);
            // 
            // buttonXNo
            // 
            this.buttonXNo.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.buttonXNo.ColorScheme.DockSiteBackColorGradientAngle = 0;
            this.buttonXNo.Location = new System.Drawing.Point(213, 128);
            this.buttonXNo.Name = "buttonXNo";
            this.buttonXNo.Size = new System.Drawing.Size(75, 23);
            this.buttonXNo.TabIndex = 5;
            this.buttonXNo.Text = "No";
            this.buttonXNo.Click += new System.EventHandler(this.buttonXNo_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = global::MineTro.GUI.BaseImage.blackboard;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pictureBox1.Location = new System.Drawing.Point(12, 21);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(96, 81);
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            // 
            // TutorialMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(377, 159);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.buttonXNo);
            this.Controls.Add(this.buttonXYes);
            this.Controls.Add(this.checkBoxDontAskAgain);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TutorialMessageBox";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Open the Tutorials?";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion

		public TutorialMessageBox()
		{
			InitializeComponent();

			// Texts are assigned after InitializeComponent so the MsgStr values replace the
			// designer's literal strings.
			BackColor = PowerGui.ControlUserSettings.Shared.DefaultContainerBackgroundColor;
			
			Text		= MsgStr.OpenTutorials;
			label1.Text = MsgStr.TutorialMessageBoxText;
			
			buttonXNo.Text	= MsgStr.No;
			buttonXYes.Text = MsgStr.Yes;
			checkBoxDontAskAgain.Text = MsgStr.DontAskAgain;
		}

		/// <summary>
		/// Asks the user whether to open the tutorials, unless this is turned off in the settings.
		/// </summary>
		/// <returns>True, if the users says, Yes</returns>
		public static bool QueryUserShowTutorials()
		{
			if (WindowSettings.Shared.ShowTutorialMessageBox)
			{
				using (TutorialMessageBox messageBox = new TutorialMessageBox())
				{
					if (messageBox.ShowDialog() != DialogResult.Cancel)
					{
						// Reached only for Yes or No, so the checkbox is saved even when the user
						// declines. For example, No with the box ticked turns the query off and
						// returns false.
						WindowSettings.Shared.ShowTutorialMessageBox = !messageBox.checkBoxDontAskAgain.Checked;
						return messageBox.DialogResult == DialogResult.Yes;
					}
				}
			}
			return false;
		}

		private void buttonXYes_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Yes;
		}

		private void buttonXNo_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.No;
		}
	}
}
