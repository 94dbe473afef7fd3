/*
 * Edits one mind-map link with a panel per link kind and a default-or-custom colour choice.
 * SelectHyperlink copies the link's address and two arguments into shared fields and fills the
 * matching panel while change tracking is suppressed. Text box handlers write edits back into
 * those same fields, and the kind radios swap the visible panel and refill it from them, so typed
 * values carry across kinds. Every real edit sets HasChanged, which raises
 * ContentHasChangedChanged, and GetChangedHyperlinkAsNew builds a fresh link from the fields, the
 * selected kind and the colour choice.
 */
using System;
using MineTro.Data;
using System.Drawing;
using System.ComponentModel;
using MineTro.Utils;
using System.Windows.Forms;
using PowerGui.Controls;
using System.IO;

namespace MineTro.GUI
{
	public class HyperlinkEditControl : UserControl
	{
		IContainer components;
		GroupBox groupBox2;
		ColorWell colorWellHyperlinkColor;
		RadioButton radioButtonUseCustomColor, radioButtonUseDefaultColor;
		GroupBox groupBox1;
		RadioButton radioEMail;
		RadioButton radioURL;
		RadioButton radioLocalFile;
		RadioButton radioNovaUrl;
		RadioButton radioNovaFile;
		Panel panel1;
		Panel panelNovaFile;
		Button buttonChooseNovaFile;
		TextBox textNovaFileSelect;
		Label label7;
		TextBox textNovaFile;
		Label label8;
		Panel panelNovaUrl;
		TextBox textNovaUrlSelect;
		Label label6;
		TextBox textNovaUrl;
		Label label5;
		Panel panelLocalFile;
		Button buttonChooseFile;
		TextBox textLocalFileName;
		Label label4;
		Panel panelURL;
		TextBox textURL;
		Label labelURL;
		Panel panelEmail;
		TextBox textMailMessage;
		TextBox textMailSubject;
		TextBox textMailTo;
		Label label3;
		Label label2;
		Label label1;
		/// <summary>
		/// _isUpdating is true only while UpdateUI runs, so handlers fired by its own writes leave
		/// HasChanged alone; _hasChanged backs HasChanged.
		/// </summary>
		bool _isUpdating, _hasChanged;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// All five link-kind radios share radioEMail_CheckedChanged and both colour radios share
		/// radioButtonUseCustomColor_CheckedChanged; radioNovaFile and radioButtonUseDefaultColor
		/// start checked.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HyperlinkEditControl));
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.colorWellHyperlinkColor = new PowerGui.Controls.ColorWell();
			this.radioButtonUseCustomColor = new System.Windows.Forms.RadioButton();
			this.radioButtonUseDefaultColor = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioEMail = new System.Windows.Forms.RadioButton();
			this.radioURL = new System.Windows.Forms.RadioButton();
			this.radioLocalFile = new System.Windows.Forms.RadioButton();
			this.radioNovaUrl = new System.Windows.Forms.RadioButton();
			this.radioNovaFile = new System.Windows.Forms.RadioButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panelNovaFile = new System.Windows.Forms.Panel();
			this.buttonChooseNovaFile = new System.Windows.Forms.Button();
			this.textNovaFileSelect = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.textNovaFile = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.panelNovaUrl = new System.Windows.Forms.Panel();
			this.textNovaUrlSelect = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.textNovaUrl = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.panelLocalFile = new System.Windows.Forms.Panel();
			this.buttonChooseFile = new System.Windows.Forms.Button();
			this.textLocalFileName = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.panelURL = new System.Windows.Forms.Panel();
			this.textURL = new System.Windows.Forms.TextBox();
			this.labelURL = new System.Windows.Forms.Label();
			this.panelEmail = new System.Windows.Forms.Panel();
			this.textMailMessage = new System.Windows.Forms.TextBox();
			this.textMailSubject = new System.Windows.Forms.TextBox();
			this.textMailTo = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.panelNovaFile.SuspendLayout();
			this.panelNovaUrl.SuspendLayout();
			this.panelLocalFile.SuspendLayout();
			this.panelURL.SuspendLayout();
			this.panelEmail.SuspendLayout();
			this.SuspendLayout();
			//
			// groupBox2
			//
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.AccessibleDescription = null;
			this.groupBox2.AccessibleName = null;
			this.groupBox2.BackgroundImage = null;
			this.groupBox2.Controls.Add(this.colorWellHyperlinkColor);
			this.groupBox2.Controls.Add(this.radioButtonUseCustomColor);
			this.groupBox2.Controls.Add(this.radioButtonUseDefaultColor);
			this.groupBox2.Font = null;
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			//
			// colorWellHyperlinkColor
			//
			resources.ApplyResources(this.colorWellHyperlinkColor, "colorWellHyperlinkColor");
			this.colorWellHyperlinkColor.AccessibleDescription = null;
			this.colorWellHyperlinkColor.AccessibleName = null;
			this.colorWellHyperlinkColor.BackgroundImage = null;
			this.colorWellHyperlinkColor.Font = null;
			this.colorWellHyperlinkColor.MinimumSize = new System.Drawing.Size(15, 15);
			this.colorWellHyperlinkColor.Name = "colorWellHyperlinkColor";
			this.colorWellHyperlinkColor.WellColor = System.Drawing.Color.White;
			this.colorWellHyperlinkColor.WellColorChanged += new System.EventHandler(this.colorWellHyperlinkColor_WellColorChanged);
			//
			// radioButtonUseCustomColor
			//
			resources.ApplyResources(this.radioButtonUseCustomColor, "radioButtonUseCustomColor");
			this.radioButtonUseCustomColor.AccessibleDescription = null;
			this.radioButtonUseCustomColor.AccessibleName = null;
			this.radioButtonUseCustomColor.BackgroundImage = null;
			this.radioButtonUseCustomColor.Font = null;
			this.radioButtonUseCustomColor.Name = "radioButtonUseCustomColor";
			this.radioButtonUseCustomColor.TabStop = true;
			this.radioButtonUseCustomColor.UseVisualStyleBackColor = true;
			this.radioButtonUseCustomColor.CheckedChanged += new System.EventHandler(this.radioButtonUseCustomColor_CheckedChanged);
			//
			// radioButtonUseDefaultColor
			//
			resources.ApplyResources(this.radioButtonUseDefaultColor, "radioButtonUseDefaultColor");
			this.radioButtonUseDefaultColor.AccessibleDescription = null;
			this.radioButtonUseDefaultColor.AccessibleName = null;
			this.radioButtonUseDefaultColor.BackgroundImage = null;
			this.radioButtonUseDefaultColor.Checked = true;
			this.radioButtonUseDefaultColor.Font = null;
			this.radioButtonUseDefaultColor.Name = "radioButtonUseDefaultColor";
			this.radioButtonUseDefaultColor.TabStop = true;
			this.radioButtonUseDefaultColor.UseVisualStyleBackColor = true;
			this.radioButtonUseDefaultColor.CheckedChanged += new System.EventHandler(this.radioButtonUseCustomColor_CheckedChanged);
			//
			// groupBox1
			//
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.AccessibleDescription = null;
			this.groupBox1.AccessibleName = null;
			this.groupBox1.BackgroundImage = null;
			this.groupBox1.Controls.Add(this.radioEMail);
			this.groupBox1.Controls.Add(this.radioURL);
			this.groupBox1.Controls.Add(this.radioLocalFile);
			this.groupBox1.Controls.Add(this.radioNovaUrl);
			this.groupBox1.Controls.Add(this.radioNovaFile);
			this.groupBox1.Font = null;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			//
			// radioEMail
			//
			resources.ApplyResources(this.radioEMail, "radioEMail");
			this.radioEMail.AccessibleDescription = null;
			this.radioEMail.AccessibleName = null;
			this.radioEMail.BackgroundImage = null;
			this.radioEMail.Font = null;
			this.radioEMail.Name = "radioEMail";
			this.radioEMail.TabStop = true;
			this.radioEMail.UseVisualStyleBackColor = true;
			this.radioEMail.CheckedChanged += new System.EventHandler(this.radioEMail_CheckedChanged);
			//
			// radioURL
			//
			resources.ApplyResources(this.radioURL, "radioURL");
			this.radioURL.AccessibleDescription = null;
			this.radioURL.AccessibleName = null;
			this.radioURL.BackgroundImage = null;
			this.radioURL.Font = null;
			this.radioURL.Name = "radioURL";
			this.radioURL.TabStop = true;
			this.radioURL.UseVisualStyleBackColor = true;
			this.radioURL.CheckedChanged += new System.EventHandler(this.radioEMail_CheckedChanged);
			//
			// radioLocalFile
			//
			resources.ApplyResources(this.radioLocalFile, "radioLocalFile");
			this.radioLocalFile.AccessibleDescription = null;
			this.radioLocalFile.AccessibleName = null;
			this.radioLocalFile.BackgroundImage = null;
			this.radioLocalFile.Font = null;
			this.radioLocalFile.Name = "radioLocalFile";
			this.radioLocalFile.TabStop = true;
			this.radioLocalFile.UseVisualStyleBackColor = true;
			this.radioLocalFile.CheckedChanged += new System.EventHandler(this.radioEMail_CheckedChanged);
			//
			// radioNovaUrl
			//
			resources.ApplyResources(this.radioNovaUrl, "radioNovaUrl");
			this.radioNovaUrl.AccessibleDescription = null;
			this.radioNovaUrl.AccessibleName = null;
			this.radioNovaUrl.BackgroundImage = null;
			this.radioNovaUrl.Font = null;
			this.radioNovaUrl.Name = "radioNovaUrl";
			this.radioNovaUrl.TabStop = true;
			this.radioNovaUrl.UseVisualStyleBackColor = true;
			this.radioNovaUrl.CheckedChanged += new System.EventHandler(this.radioEMail_CheckedChanged);
			//
			// radioNovaFile
			//
			resources.ApplyResources(this.radioNovaFile, "radioNovaFile");
			this.radioNovaFile.AccessibleDescription = null;
			this.radioNovaFile.AccessibleName = null;
			this.radioNovaFile.BackgroundImage = null;
			this.radioNovaFile.Checked = true;
			this.radioNovaFile.Font = null;
			this.radioNovaFile.Name = "radioNovaFile";
			this.radioNovaFile.TabStop = true;
			this.radioNovaFile.UseVisualStyleBackColor = true;
			this.radioNovaFile.CheckedChanged += new System.EventHandler(this.radioEMail_CheckedChanged);
			//
			// panel1
			//
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.AccessibleDescription = null;
			this.panel1.AccessibleName = null;
			this.panel1.BackgroundImage = null;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Font = null;
			this.panel1.Name = "panel1";
			//
			// panelNovaFile
			//
			resources.ApplyResources(this.panelNovaFile, "panelNovaFile");
			this.panelNovaFile.AccessibleDescription = null;
			this.panelNovaFile.AccessibleName = null;
			this.panelNovaFile.BackgroundImage = null;
			this.panelNovaFile.Controls.Add(this.buttonChooseNovaFile);
			this.panelNovaFile.Controls.Add(this.textNovaFileSelect);
			this.panelNovaFile.Controls.Add(this.label7);
			this.panelNovaFile.Controls.Add(this.textNovaFile);
			this.panelNovaFile.Controls.Add(this.label8);
			this.panelNovaFile.Font = null;
			this.panelNovaFile.Name = "panelNovaFile";
			//
			// buttonChooseNovaFile
			//
			resources.ApplyResources(this.buttonChooseNovaFile, "buttonChooseNovaFile");
			this.buttonChooseNovaFile.AccessibleDescription = null;
			this.buttonChooseNovaFile.AccessibleName = null;
			this.buttonChooseNovaFile.BackgroundImage = null;
			this.buttonChooseNovaFile.Font = null;
			this.buttonChooseNovaFile.Name = "buttonChooseNovaFile";
			this.buttonChooseNovaFile.UseVisualStyleBackColor = true;
			this.buttonChooseNovaFile.Click += new System.EventHandler(this.HChooseNovaFile);
			//
			// textNovaFileSelect
			//
			resources.ApplyResources(this.textNovaFileSelect, "textNovaFileSelect");
			this.textNovaFileSelect.AccessibleDescription = null;
			this.textNovaFileSelect.AccessibleName = null;
			this.textNovaFileSelect.BackgroundImage = null;
			this.textNovaFileSelect.Font = null;
			this.textNovaFileSelect.Name = "textNovaFileSelect";
			this.textNovaFileSelect.TextChanged += new System.EventHandler(this.textNovaFileSelect_TextChanged);
			//
			// label7
			//
			resources.ApplyResources(this.label7, "label7");
			this.label7.AccessibleDescription = null;
			this.label7.AccessibleName = null;
			this.label7.Font = null;
			this.label7.Name = "label7";
			//
			// textNovaFile
			//
			resources.ApplyResources(this.textNovaFile, "textNovaFile");
			this.textNovaFile.AccessibleDescription = null;
			this.textNovaFile.AccessibleName = null;
			this.textNovaFile.BackgroundImage = null;
			this.textNovaFile.Font = null;
			this.textNovaFile.Name = "textNovaFile";
			this.textNovaFile.TextChanged += new System.EventHandler(this.textNovaFile_TextChanged);
			//
			// label8
			//
			resources.ApplyResources(this.label8, "label8");
			this.label8.AccessibleDescription = null;
			this.label8.AccessibleName = null;
			this.label8.Font = null;
			this.label8.Name = "label8";
			//
			// panelNovaUrl
			//
			resources.ApplyResources(this.panelNovaUrl, "panelNovaUrl");
			this.panelNovaUrl.AccessibleDescription = null;
			this.panelNovaUrl.AccessibleName = null;
			this.panelNovaUrl.BackgroundImage = null;
			this.panelNovaUrl.Controls.Add(this.textNovaUrlSelect);
			this.panelNovaUrl.Controls.Add(this.label6);
			this.panelNovaUrl.Controls.Add(this.textNovaUrl);
			this.panelNovaUrl.Controls.Add(this.label5);
			this.panelNovaUrl.Font = null;
			this.panelNovaUrl.Name = "panelNovaUrl";
			//
			// textNovaUrlSelect
			//
			resources.ApplyResources(this.textNovaUrlSelect, "textNovaUrlSelect");
			this.textNovaUrlSelect.AccessibleDescription = null;
			this.textNovaUrlSelect.AccessibleName = null;
			this.textNovaUrlSelect.BackgroundImage = null;
			this.textNovaUrlSelect.Font = null;
			this.textNovaUrlSelect.Name = "textNovaUrlSelect";
			this.textNovaUrlSelect.TextChanged += new System.EventHandler(this.textNovaUrlSelect_TextChanged);
			//
			// label6
			//
			resources.ApplyResources(this.label6, "label6");
			this.label6.AccessibleDescription = null;
			this.label6.AccessibleName = null;
			this.label6.Font = null;
			this.label6.Name = "label6";
			//
			// textNovaUrl
			//
			resources.ApplyResources(this.textNovaUrl, "textNovaUrl");
			this.textNovaUrl.AccessibleDescription = null;
			this.textNovaUrl.AccessibleName = null;
			this.textNovaUrl.BackgroundImage = null;
			this.textNovaUrl.Font = null;
			this.textNovaUrl.Name = "textNovaUrl";
			this.textNovaUrl.TextChanged += new System.EventHandler(this.textNovaUrl_TextChanged);
			//
			// label5
			//
			resources.ApplyResources(this.label5, "label5");
			this.label5.AccessibleDescription = null;
			this.label5.AccessibleName = null;
			this.label5.Font = null;
			this.label5.Name = "label5";
			//
			// panelLocalFile
			//
			resources.ApplyResources(this.panelLocalFile, "panelLocalFile");
			this.panelLocalFile.AccessibleDescription = null;
			this.panelLocalFile.AccessibleName = null;
			this.panelLocalFile.BackgroundImage = null;
			this.panelLocalFile.Controls.Add(this.buttonChooseFile);
			this.panelLocalFile.Controls.Add(this.textLocalFileName);
			this.panelLocalFile.Controls.Add(this.label4);
			this.panelLocalFile.Font = null;
			this.panelLocalFile.Name = "panelLocalFile";
			//
			// buttonChooseFile
			//
			resources.ApplyResources(this.buttonChooseFile, "buttonChooseFile");
			this.buttonChooseFile.AccessibleDescription = null;
			this.buttonChooseFile.AccessibleName = null;
			this.buttonChooseFile.BackgroundImage = null;
			this.buttonChooseFile.Font = null;
			this.buttonChooseFile.Name = "buttonChooseFile";
			this.buttonChooseFile.UseVisualStyleBackColor = true;
			this.buttonChooseFile.Click += new System.EventHandler(this.HChooseLocalFile);
			//
			// textLocalFileName
			//
			resources.ApplyResources(this.textLocalFileName, "textLocalFileName");
			this.textLocalFileName.AccessibleDescription = null;
			this.textLocalFileName.AccessibleName = null;
			this.textLocalFileName.BackgroundImage = null;
			this.textLocalFileName.Font = null;
			this.textLocalFileName.Name = "textLocalFileName";
			this.textLocalFileName.TextChanged += new System.EventHandler(this.textLocalFileName_TextChanged);
			//
			// label4
			//
			resources.ApplyResources(this.label4, "label4");
			this.label4.AccessibleDescription = null;
			this.label4.AccessibleName = null;
			this.label4.Font = null;
			this.label4.Name = "label4";
			//
			// panelURL
			//
			resources.ApplyResources(this.panelURL, "panelURL");
			this.panelURL.AccessibleDescription = null;
			this.panelURL.AccessibleName = null;
			this.panelURL.BackgroundImage = null;
			this.panelURL.Controls.Add(this.textURL);
			this.panelURL.Controls.Add(this.labelURL);
			this.panelURL.Font = null;
			this.panelURL.Name = "panelURL";
			//
			// textURL
			//
			resources.ApplyResources(this.textURL, "textURL");
			this.textURL.AccessibleDescription = null;
			this.textURL.AccessibleName = null;
			this.textURL.BackgroundImage = null;
			this.textURL.Font = null;
			this.textURL.Name = "textURL";
			this.textURL.TextChanged += new System.EventHandler(this.textURL_TextChanged);
			//
			// labelURL
			//
			resources.ApplyResources(this.labelURL, "labelURL");
			this.labelURL.AccessibleDescription = null;
			this.labelURL.AccessibleName = null;
			this.labelURL.Font = null;
			this.labelURL.Name = "labelURL";
			//
			// panelEmail
			//
			resources.ApplyResources(this.panelEmail, "panelEmail");
			this.panelEmail.AccessibleDescription = null;
			this.panelEmail.AccessibleName = null;
			this.panelEmail.BackgroundImage = null;
			this.panelEmail.Controls.Add(this.textMailMessage);
			this.panelEmail.Controls.Add(this.textMailSubject);
			this.panelEmail.Controls.Add(this.textMailTo);
			this.panelEmail.Controls.Add(this.label3);
			this.panelEmail.Controls.Add(this.label2);
			this.panelEmail.Controls.Add(this.label1);
			this.panelEmail.Font = null;
			this.panelEmail.Name = "panelEmail";
			//
			// textMailMessage
			//
			resources.ApplyResources(this.textMailMessage, "textMailMessage");
			this.textMailMessage.AccessibleDescription = null;
			this.textMailMessage.AccessibleName = null;
			this.textMailMessage.BackgroundImage = null;
			this.textMailMessage.Font = null;
			this.textMailMessage.Name = "textMailMessage";
			this.textMailMessage.TextChanged += new System.EventHandler(this.textMailMessage_TextChanged);
			//
			// textMailSubject
			//
			resources.ApplyResources(this.textMailSubject, "textMailSubject");
			this.textMailSubject.AccessibleDescription = null;
			this.textMailSubject.AccessibleName = null;
			this.textMailSubject.BackgroundImage = null;
			this.textMailSubject.Font = null;
			this.textMailSubject.Name = "textMailSubject";
			this.textMailSubject.TextChanged += new System.EventHandler(this.textMailSubject_TextChanged);
			//
			// textMailTo
			//
			resources.ApplyResources(this.textMailTo, "textMailTo");
			this.textMailTo.AccessibleDescription = null;
			this.textMailTo.AccessibleName = null;
			this.textMailTo.BackgroundImage = null;
			this.textMailTo.Font = null;
			this.textMailTo.Name = "textMailTo";
			this.textMailTo.TextChanged += new System.EventHandler(this.textMailTo_TextChanged);
			//
			// label3
			//
			resources.ApplyResources(this.label3, "label3");
			this.label3.AccessibleDescription = null;
			this.label3.AccessibleName = null;
			this.label3.Font = null;
			this.label3.Name = "label3";
			//
			// label2
			//
			resources.ApplyResources(this.label2, "label2");
			this.label2.AccessibleDescription = null;
			this.label2.AccessibleName = null;
			this.label2.Font = null;
			this.label2.Name = "label2";
			//
			// label1
			//
			resources.ApplyResources(this.label1, "label1");
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			this.label1.Font = null;
			this.label1.Name = "label1";
			//
			// HyperlinkEditControl
			//
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.panelNovaUrl);
			this.Controls.Add(this.panelLocalFile);
			this.Controls.Add(this.panelURL);
			this.Controls.Add(this.panelEmail);
			this.Controls.Add(this.panelNovaFile);
			this.Font = null;
			this.Name = "HyperlinkEditControl";
			this.Load += new System.EventHandler(this.HyperlinkEditControl_Load);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.panelNovaFile.ResumeLayout(false);
			this.panelNovaFile.PerformLayout();
			this.panelNovaUrl.ResumeLayout(false);
			this.panelNovaUrl.PerformLayout();
			this.panelLocalFile.ResumeLayout(false);
			this.panelLocalFile.PerformLayout();
			this.panelURL.ResumeLayout(false);
			this.panelURL.PerformLayout();
			this.panelEmail.ResumeLayout(false);
			this.panelEmail.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public HyperlinkEditControl()
		{
			InitializeComponent();
			// Shows only the map-file panel, matching radioNovaFile, which starts checked.
			ActivatePanel(panelNovaFile);
		}

		void UpdateUI()
		{
			_isUpdating = true;
			try
			{
				// A null link disables the whole control and leaves the shared fields and text
				// boxes as they were.
				Enabled = _hyperlink != null;

				if (_hyperlink != null)
				{
					// Aktiveren des entsprechenden Panels
					NMHyperlinkLinkType type = _hyperlink.LinkType;
					// Null parts become empty strings, matching what the text boxes hold, so
					// refilling a box with the same value does not count as an edit.
					_url = _hyperlink.LinkUrl ?? "";
					_arg1 = _hyperlink.LinkArg ?? "";
					_arg2 = _hyperlink.LinkArg2 ?? "";
					// Must follow the three assignments above, since the panel is refilled from
					// them.
					SelectPanel4Type(type);

					if (_hyperlink.LinkColor == Color.Empty)
					{
						colorWellHyperlinkColor.WellColor = GetDefaultColor4Type(type);
					}
					else
					{
						colorWellHyperlinkColor.WellColor = _hyperlink.LinkColor;
					}
					// The default radio is chosen by comparing colours, so a stored custom colour
					// equal to the kind's default shows as default and is later saved as
					// Color.Empty.
					radioButtonUseDefaultColor.Checked = colorWellHyperlinkColor.WellColor == GetDefaultColor4Type(type);
					radioButtonUseCustomColor.Checked = !radioButtonUseDefaultColor.Checked;
				}
				// Cleared inside the update so listeners see an unchanged state even when the
				// assignments above fired handlers.
				HasChanged = false;

			}
			finally
			{
				_isUpdating = false;
			}
		}

		Color GetDefaultColor4Type(NMHyperlinkLinkType type)
		{
			// E-mail and any kind not listed fall to the mail colour.
			switch (type)
			{
				case NMHyperlinkLinkType.File:
					return DefaultFileColor;
				case NMHyperlinkLinkType.Url:
					return DefaultUrlColor;
				case NMHyperlinkLinkType.MineTroDocumentUrl:
					return DefaultMinetroDocumentUrlColor;
				case NMHyperlinkLinkType.MineTroDocumentFile:
					return DefaultMinetroDocumentFileColor;
				default:
					return DefaultMailColor;
			}
		}

		void SelectPanel4Type(NMHyperlinkLinkType type)
		{
			// Setting a radio's Checked can re-enter this method through
			// radioEMail_CheckedChanged; the refresh and ActivatePanel calls of this outer call
			// run after that, so this kind's panel is the one left showing.
			switch (type)
			{
				case NMHyperlinkLinkType.File:
					// Aktiveren des File-Panels
					panelLocalFile.BringToFront();
					radioLocalFile.Checked = true;
					RefreshFilePanel();
					ActivatePanel(panelLocalFile);
					break;
				case NMHyperlinkLinkType.Url:
					panelURL.BringToFront();
					radioURL.Checked = true;
					RefreshUrlPanel();
					ActivatePanel(panelURL);
					break;
				case NMHyperlinkLinkType.MineTroDocumentUrl:
					// Aktiveren des MineTro-Document-Panels
					panelNovaUrl.BringToFront();
					radioNovaUrl.Checked = true;
					RefreshMinetroDocumentUrlPanel();
					ActivatePanel(panelNovaUrl);
					break;
				case NMHyperlinkLinkType.MineTroDocumentFile:
					// Aktiveren des MineTro-Document-File-Panels
					panelNovaFile.BringToFront();
					radioNovaFile.Checked = true;
					RefreshMinetroDocumentFilePanel();
					ActivatePanel(panelNovaFile);
					break;
				case NMHyperlinkLinkType.EMail:
					// Aktiveren des Mail-Panels
					panelEmail.BringToFront();
					radioEMail.Checked = true;
					RefreshMailPanel();
					ActivatePanel(panelEmail);
					break;
			}
		}

		/// <summary>
		/// Shows exactly the given panel and hides the other four; a panel outside this list leaves
		/// all five hidden.
		/// </summary>
		void ActivatePanel(Panel panel)
		{
			Panel[] panels = new Panel[] { panelEmail, panelLocalFile, panelNovaFile, panelNovaUrl, panelURL };
			foreach (Panel p in panels)
			{
				p.Visible = p == panel;
			}
		}

		void RefreshAllPanels()
		{
			RefreshFilePanel();
			RefreshUrlPanel();
			RefreshMinetroDocumentUrlPanel();
			RefreshMinetroDocumentFilePanel();
			RefreshMailPanel();
		}

		void RefreshFilePanel()
		{
			// The file, URL and both map panels read the same _url, so an address typed in one
			// appears in the next panel shown.
			textLocalFileName.Text = _url;
		}

		void RefreshUrlPanel()
		{
			textURL.Text = _url;
		}

		void RefreshMinetroDocumentUrlPanel()
		{
			textNovaUrl.Text = _url;
			textNovaUrlSelect.Text = _arg1;
		}
		void RefreshMinetroDocumentFilePanel()
		{
			textNovaFile.Text = _url;
			textNovaFileSelect.Text = _arg1;
		}

		void RefreshMailPanel()
		{
			// E-mail uses _url for the recipient, _arg1 for the subject and _arg2 for the body;
			// the map panels reuse _arg1 for their second box.
			textMailTo.Text = _url;
			textMailSubject.Text = _arg1;
			textMailMessage.Text = _arg2;
		}

		public virtual bool HasChanged
		{
			get { return _hasChanged; }
			// Raises the event on every assignment, even when the value is unchanged, so listeners
			// see each reset to false from UpdateUI.
			private set
			{
				_hasChanged = value;
				OnHasChangedChanged(new GenericEventArgs<bool>(value));
			}
		}
		protected virtual void OnHasChangedChanged(GenericEventArgs<bool> e)
		{
			if (ContentHasChangedChanged != null)
				ContentHasChangedChanged(this, e);
		}
		public event EventHandler<GenericEventArgs<bool>> ContentHasChangedChanged;

		// This method creates a new NMHyperlink based on the current UI content
		public NMHyperlink GetChangedHyperlinkAsNew()
		{
			NMHyperlinkLinkType type = GetTypeFromSelection();
			// These nulls go into the shared fields themselves, so panels refreshed later show
			// those parts empty. Example: for a URL link both _arg1 and _arg2 become null; for a
			// map link only _arg2 does.
			if (type != NMHyperlinkLinkType.EMail)
				_arg2 = null;

			if (type == NMHyperlinkLinkType.Url || type == NMHyperlinkLinkType.File)
				_arg1 = null;

			// With the default colour radio checked the link stores Color.Empty, which UpdateUI
			// later maps back to the kind's default colour.
			NMHyperlink r = new NMHyperlink(type, _url, _arg1, _arg2, radioButtonUseCustomColor.Checked ? colorWellHyperlinkColor.WellColor : Color.Empty);

			return r;

		}

		NMHyperlinkLinkType GetTypeFromSelection()
		{
			if (radioEMail.Checked)
				return NMHyperlinkLinkType.EMail;

			if (radioLocalFile.Checked)
				return NMHyperlinkLinkType.File;

			if (radioNovaFile.Checked)
				return NMHyperlinkLinkType.MineTroDocumentFile;

			if (radioNovaUrl.Checked)
				return NMHyperlinkLinkType.MineTroDocumentUrl;

			// URL is the fallback when none of the other four radios is checked.
			return NMHyperlinkLinkType.Url;
		}

		private void HChooseLocalFile(object sender, EventArgs e)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{

				dlg.RestoreDirectory = true;
				dlg.FileName = textLocalFileName.Text;

				if (dlg.ShowDialog() == DialogResult.OK)
				{
					// Assigning the text raises textLocalFileName_TextChanged, which copies the
					// path into _url and marks the control changed.
					textLocalFileName.Text = dlg.FileName;
				}
			}
		}

		private void HChooseNovaFile(object sender, EventArgs e)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{

				dlg.RestoreDirectory = true;
				// The filter is a display text and a pattern joined by a bar, limiting the dialog
				// to .nmind files.
				dlg.Filter = MsgStr.MindMapFiles + "|*.nmind";
				dlg.FileName = textNovaFile.Text;

				if (dlg.ShowDialog() == DialogResult.OK)
				{
					textNovaFile.Text = dlg.FileName;
				}
			}
		}

		NMHyperlink _hyperlink;
		string _url, _arg1, _arg2;

		/// <summary>
		/// The link is kept and the whole UI rebuilt from it; calling it again rereads the default
		/// colours set since.
		/// </summary>
		public void SelectHyperlink(NMHyperlink link)
		{
			_hyperlink = link;
			UpdateUI();

		}

		Color _defaultMailColor;

		public Color DefaultMailColor
		{
			get { return _defaultMailColor; }
			set
			{
				// The default colour setters only store the value; the colour well picks it up at
				// the next UpdateUI or colour-radio change.
				if (_defaultMailColor != value)
				{
					_defaultMailColor = value;
				}
			}
		}

		Color _defaultFileColor;

		public Color DefaultFileColor
		{
			get { return _defaultFileColor; }
			set
			{
				if (_defaultFileColor != value)
				{
					_defaultFileColor = value;
				}
			}
		}

		Color _defaultUrlColor;

		public Color DefaultUrlColor
		{
			get { return _defaultUrlColor; }
			set
			{
				if (_defaultUrlColor != value)
				{
					_defaultUrlColor = value;
				}
			}
		}

		Color _defaultMinetroDocumentUrlColor;

		public Color DefaultMinetroDocumentUrlColor
		{
			get { return _defaultMinetroDocumentUrlColor; }
			set
			{
				if (_defaultMinetroDocumentUrlColor != value)
				{
					_defaultMinetroDocumentUrlColor = value;
				}
			}
		}

		Color _defaultMinetroDocumentFileColor;

		public Color DefaultMinetroDocumentFileColor
		{
			get { return _defaultMinetroDocumentFileColor; }
			set
			{
				if (_defaultMinetroDocumentFileColor != value)
				{
					_defaultMinetroDocumentFileColor = value;
				}
			}
		}


		/// <summary>
		/// Handles all five kind radios; it can fire for both the radio being unchecked and the one
		/// being checked, and reads the current selection each time rather than the sender.
		/// </summary>
		private void radioEMail_CheckedChanged(object sender, EventArgs e)
		{
			NMHyperlinkLinkType type = GetTypeFromSelection();
			SelectPanel4Type(type);
			if (!_isUpdating)
				HasChanged = true;
		}

		private void radioButtonUseCustomColor_CheckedChanged(object sender, EventArgs e)
		{
			// The well is editable only with the custom radio; choosing default writes the current
			// kind's default into it, which raises WellColorChanged and so marks an edit unless
			// UpdateUI is running.
			colorWellHyperlinkColor.Enabled = radioButtonUseCustomColor.Checked;
			if (radioButtonUseDefaultColor.Checked)
			{
				// Set default color for current type
				colorWellHyperlinkColor.WellColor = GetDefaultColor4Type(GetTypeFromSelection());
			}

		}

		private void colorWellHyperlinkColor_WellColorChanged(object sender, EventArgs e)
		{
			if (!_isUpdating)
				HasChanged = true;
		}
		private void textNovaFileSelect_TextChanged(object sender, EventArgs e)
		{
			// Comparing first keeps a refresh that writes back the value already held from
			// counting as an edit; _arg1 is shared with the subject box and the other map panel.
			if (_arg1 != textNovaFileSelect.Text)
			{
				_arg1 = textNovaFileSelect.Text;
				if (!_isUpdating)
					HasChanged = true;
			}
		}
		private void textNovaFile_TextChanged(object sender, EventArgs e)
		{
			if (_url != textNovaFile.Text)
			{
				_url = textNovaFile.Text;
				if (!_isUpdating)
					HasChanged = true;
			}
		}
		private void textNovaUrlSelect_TextChanged(object sender, EventArgs e)
		{
			if (_arg1 != textNovaUrlSelect.Text)
			{
				_arg1 = textNovaUrlSelect.Text;
				if (!_isUpdating)
					HasChanged = true;
			}
		}

		private void textNovaUrl_TextChanged(object sender, EventArgs e)
		{
			if (_url != textNovaUrl.Text)
			{
				_url = textNovaUrl.Text;
				if (!_isUpdating)
					HasChanged = true;
			}
		}

		private void textLocalFileName_TextChanged(object sender, EventArgs e)
		{
			if (_url != textLocalFileName.Text)
			{
				_url = textLocalFileName.Text;
				if (!_isUpdating)
					HasChanged = true;
			}
		}

		private void textURL_TextChanged(object sender, EventArgs e)
		{
			if (_url != textURL.Text)
			{
				_url = textURL.Text;
				if (!_isUpdating)
					HasChanged = true;
			}
		}

		private void textMailMessage_TextChanged(object sender, EventArgs e)
		{
			if (_arg2 != textMailMessage.Text)
			{
				_arg2 = textMailMessage.Text;
				if (!_isUpdating)
					HasChanged = true;
			}
		}

		private void textMailSubject_TextChanged(object sender, EventArgs e)
		{
			if (_arg1 != textMailSubject.Text)
			{
				_arg1 = textMailSubject.Text;
				if (!_isUpdating)
					HasChanged = true;
			}
		}

		private void textMailTo_TextChanged(object sender, EventArgs e)
		{
			if (_url != textMailTo.Text)
			{
				_url = textMailTo.Text;
				if (!_isUpdating)
					HasChanged = true;
			}
		}

		private void HyperlinkEditControl_Load(object sender, EventArgs e)
		{
		}
	}
}
