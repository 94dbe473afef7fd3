/*
 * A form that hosts a tutorial control filling its client area. It applies the shared colour
 * scheme when it is built, and again each time the shared settings report a change. LoadData fills
 * the control with tutorial data from an address picked by edition.
 */
namespace MineTro.GUI.Tutor
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using DevComponents.DotNetBar;
	using MineTro.Common;
    using PowerGui;

	public class TutorWindow : Office2007Form
	{
		private System.ComponentModel.IContainer components;
		private TutorControl tutorControl1;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The shared settings object holds this handler until it is removed, which would
				// keep the disposed form reachable.
				ControlUserSettings.Shared.ColorSettingsChanged -= new EventHandler(Instance_ColorSettingsChanged);
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TutorWindow));
            this.tutorControl1 = new MineTro.GUI.Tutor.TutorControl();
            this.SuspendLayout();
            // 
            // tutorControl1
            // 
            this.tutorControl1.BackColor = System.Drawing.Color.Transparent;
            this.tutorControl1.Data = null;
            this.tutorControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tutorControl1.Location = new System.Drawing.Point(0, 0);
            this.tutorControl1.Name = "tutorControl1";
            this.tutorControl1.Size = new System.Drawing.Size(792, 556);
            this.tutorControl1.TabIndex = 0;
            // 
            // TutorWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(792, 556);
            this.Controls.Add(this.tutorControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(378, 329);
            this.Name = "TutorWindow";
            this.ShowIcon = false;
            this.Text = "MineTro Tutor";
            this.ResumeLayout(false);

		}
		#endregion

		public TutorWindow()
		{
			InitializeComponent();

            ControlUserSettings.Shared.ApplyColorScheme(this);
            // This subscription is removed in Dispose.
            ControlUserSettings.Shared.ColorSettingsChanged += new EventHandler(Instance_ColorSettingsChanged);
		}

        void Instance_ColorSettingsChanged(object sender, EventArgs e)
        {
            ControlUserSettings.Shared.ApplyColorScheme(this);
        }

        public void LoadData()
        {
            // The edition flag picks the "Platinum" or "Pro" path segment; the loaded data
            // replaces whatever the control held before.
            tutorControl1.Data = TutorialDataLoader.LoadFromPList(string.Format("http://www.tutorial-host.example/Tutorials/MineTro4/Windows/{0}/NMTutorComponents.xml",NMRuntime.IsPlatinumVersion ? "Platinum" : "Pro"));
        }     
    }
}
