/*
 * Downloads the update file named by an XmlUpdater into a new random folder under the user's local
 * app data, shows progress in a dialog, and then lets the user open that folder or run the file.
 * Start gets the web response at once, sizes the progress bar, and shows the dialog modally on a
 * new thread. The form's Load handler starts a second thread that copies the response stream to
 * disk. The downloading flag and the response are shared across threads: cancel and close clear
 * the flag and close the response to stop the copy, and a cleared flag makes the copy delete the
 * partial file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using MineTro.Utils.Logging;
using PowerGui;
using PowerGui.Utils;

namespace MineTro.GUI.Dialogs
{
	public class UpdateDownload : Form
	{
		public static UIMessage QuitMessage = new UIMessage(Application.Exit);

		private IContainer components;
		private ProgressBar progressDownload;
		private Button butCancel;
		private Button butOpenFolder;
		private Button butInstall;
		private Label label1;
		private Label label2;
		private TextBox textTo;
		private TextBox textFrom;
		
		private WebResponse response;
		private XmlUpdater updater;
		public string outputDirectory;
		
		/// <summary>
		/// Stays true while bytes are being copied; it is cleared on cancel, on close, on a failed
		/// read, and when the copy thread finishes.
		/// </summary>
		bool downloading = true;
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(UpdateDownload));
			this.progressDownload = new ProgressBar();
			this.butCancel = new Button();
			this.butOpenFolder = new Button();
			this.butInstall = new Button();
			this.label1 = new Label();
			this.label2 = new Label();
			this.textTo = new TextBox();
			this.textFrom = new TextBox();
			this.SuspendLayout();
			this.progressDownload.AccessibleDescription = null;
			this.progressDownload.AccessibleName = null;
			resources.ApplyResources(this.progressDownload, "progressDownload");
			this.progressDownload.BackgroundImage = null;
			this.progressDownload.Font = null;
			this.progressDownload.Name = "progressDownload";
			this.butCancel.AccessibleDescription = null;
			this.butCancel.AccessibleName = null;
			resources.ApplyResources(this.butCancel, "butCancel");
			this.butCancel.BackgroundImage = null;
			this.butCancel.Font = null;
			this.butCancel.Name = "butCancel";
			this.butCancel.Click += new EventHandler(HCancel);
			this.butOpenFolder.AccessibleDescription = null;
			this.butOpenFolder.AccessibleName = null;
			resources.ApplyResources(this.butOpenFolder, "butOpenFolder");
			this.butOpenFolder.BackgroundImage = null;
			this.butOpenFolder.Font = null;
			this.butOpenFolder.Name = "butOpenFolder";
			this.butOpenFolder.Click += new EventHandler(HOpenFolder);
			this.butInstall.AccessibleDescription = null;
			this.butInstall.AccessibleName = null;
			resources.ApplyResources(this.butInstall, "butInstall");
			this.butInstall.BackgroundImage = null;
			this.butInstall.Font = null;
			this.butInstall.Name = "butInstall";
			this.butInstall.Click += new EventHandler(HInstall);
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			this.label2.AccessibleDescription = null;
			this.label2.AccessibleName = null;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			this.textTo.AccessibleDescription = null;
			this.textTo.AccessibleName = null;
			resources.ApplyResources(this.textTo, "textTo");
			this.textTo.BackgroundImage = null;
			this.textTo.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textTo.Font = null;
			this.textTo.Name = "textTo";
			this.textTo.ReadOnly = true;
			this.textFrom.AccessibleDescription = null;
			this.textFrom.AccessibleName = null;
			resources.ApplyResources(this.textFrom, "textFrom");
			this.textFrom.BackgroundImage = null;
			this.textFrom.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textFrom.Font = null;
			this.textFrom.Name = "textFrom";
			this.textFrom.ReadOnly = true;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.Controls.Add(this.textFrom);
			this.Controls.Add(this.textTo);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.butInstall);
			this.Controls.Add(this.butOpenFolder);
			this.Controls.Add(this.butCancel);
			this.Controls.Add(this.progressDownload);
			this.Font = null;
			this.Icon = null;
			this.MaximizeBox = false;
			this.Name = "UpdateDownload";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
		
		
		public UpdateDownload()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			this.InitializeComponent();
		}
		
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			// With no request made, or the copy already over, the form closes without asking.
			if (response == null || !downloading)
				return;
			
			if (!AbortDownload())
			{
				// Declining the prompt keeps the form open and the download running.
				e.Cancel = true;
				return;
			}
			
			downloading = false;
			// Publishes the cleared flag so the copy loop on the other thread sees it.
			Thread.MemoryBarrier();
			try
			{
				response.Close();
				response = null;
			}
			catch (IOException)
			{ }
			
			// Slett nedlastet fil
			try
			{
				if (File.Exists(this.OutputFileName))
					File.Delete(this.OutputFileName);
			}
			catch (IOException)
			{ }
		}
		
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			downloading = false;
			Thread.MemoryBarrier();
			if (response != null)
			{
				response.Close();
				response = null;
			}
		}
		
		public string DownloadUrl
		{
			get { return updater.DownloadUrl; }
		}
		
		public string FileName
		{
			get { return Path.GetFileName(DownloadUrl); }		
		}
		
		public string OutputFileName
		{
			get { return Path.Combine(OutputDir, FileName); }
		}
		
		public string OutputDir
		{
			get
			{
				// The first read creates the folder on disk, so any use of OutputFileName also
				// creates it.
				if (outputDirectory == null)
					outputDirectory = RandomAppDirectory();
				return outputDirectory;
			}
		}

		/// <summary>
		/// Creates missing parents first by recursing up to an existing or empty path.
		/// </summary>
		static void CoolMKDir(string dir)
		{
			if (string.IsNullOrEmpty(dir))
			    return;
			if (Directory.Exists(dir))
			    return;
			string parent = Path.GetDirectoryName(dir);
			CoolMKDir(parent);
			Directory.CreateDirectory(dir);
		}
		
		// Lag en tilfeldig bruker-app-mappe
		public static string RandomAppDirectory()
		{
			string appDir = Application.LocalUserAppDataPath;
			Random rand = new Random();
			string virt;
			do
			{
				// Picks a numbered subfolder, such as appDir\1234567, and retries until the name
				// is not already taken.
				virt = Path.Combine(appDir, rand.Next().ToString());
			} while (Directory.Exists(virt));
			CoolMKDir(virt);
			return virt;
		}
		
		public void Start(XmlUpdater xu)
		{
			updater = xu;
			try
			{
				// Returns without showing anything if there is no URL or the target file is
				// already present.
				if (updater.DownloadUrl == null || File.Exists(OutputFileName))
					return;
				
				response = updater.DownloadRequest().GetResponse();
				progressDownload.Minimum = 0;
				// ContentLength is -1 when the server sends no length, so the bar switches to
				// marquee instead of a range.
				if (response.ContentLength > 0)
					progressDownload.Maximum = (int) response.ContentLength;
				else
					progressDownload.Style = ProgressBarStyle.Marquee;
				progressDownload.Value = 0;
				downloading = true;
				
				// The copy waits for Load so that the window exists before the download thread
				// calls BeginInvoke.
				Load += delegate(object o, EventArgs e)
				{
					ThreadStart ts2 = delegate
					{
						ThreadDownloadFile(response.GetResponseStream());
					};
					Thread dlThread = new Thread(ts2);
					dlThread.Start();
				};

				ThreadStart ts = delegate
				{
					// Sett opp og vis boksen
					textFrom.Text = DownloadUrl;
					textTo.Text = OutputFileName;
					butOpenFolder.Enabled = false;
					butInstall.Enabled = false;
					ShowDialog();
				};
				// ShowDialog runs on its own thread, so Start returns right away.
				new Thread(ts).Start();
			}
            catch (SystemException)
			{
				throw;
			}
        }
		
		// Last ned fil i separat tråd
		void ThreadDownloadFile (Stream stream)
		{
			try
			{
				int bytes;
				byte[] bytesIn = new byte[4096];		// 4k read blocks
				int total = 0;
				
				using (FileStream ostream = File.Create(OutputFileName))
				{
					// Stops when the form is disposed, when the flag is cleared, or when Read
					// returns 0 at end of stream.
					while (!IsDisposed && downloading && (bytes = stream.Read(bytesIn, 0, bytesIn.Length)) > 0)
					{
						ostream.Write(bytesIn, 0, bytes);
						total += bytes;
						
						// invoke oppdatering
						if (!IsDisposed)
						{
							// Clamped because the received bytes can exceed the header's length.
							MethodInvoker mi = delegate { progressDownload.Value = Math.Min(total, progressDownload.Maximum); };
							BeginInvoke(mi);
						}
					}
				}
			}
			catch(SystemException ex)
			{
				// A cancel clears the flag before closing the response, so the read error it
				// causes is not logged.
				if (downloading)
					Logger.Shared.Log(LogSeverity.Error, ex);
				downloading = false;
			}
			// Slett nedlastet fil om avbrutt
			try
			{
				if (!downloading && File.Exists(OutputFileName))
					File.Delete(OutputFileName);
			}
			catch (IOException)
			{ }
			
			// A flag that is still true means the stream ended normally, so install and open are
			// enabled and cancel is disabled.
			if (downloading && !IsDisposed)
			{
				try
				{
					BeginInvoke((MethodInvoker) delegate
					{
						butOpenFolder.Enabled = true;
						butInstall.Enabled = true;
						butCancel.Enabled = false;
					});
				}
				catch (InvalidOperationException)
				{ }
			}
			
			// With the flag cleared, closing the form no longer asks before closing.
			downloading = false;
		}

		void HCancel(object sender, EventArgs e)
		{
			if (AbortDownload())
			{
				downloading = false;
				Thread.MemoryBarrier();
				try
				{
					response.Close();
					response = null;
					Close();
				}
				catch (IOException)
				{ }
			}
		}

		void HInstall(object sender, EventArgs e)
		{
			// Asks the runtime to quit before starting the downloaded installer.
			if (NMRuntime.QuitMessage != null) 
				NMRuntime.QuitMessage();
			Process.Start(new ProcessStartInfo(OutputFileName) { UseShellExecute = true });
		}

		void HOpenFolder(object sender, EventArgs e)
		{
			Process.Start(new ProcessStartInfo
		                 	{
		                 		FileName = "explorer.exe",
		                 		Arguments = string.Format("\"{0}\"", OutputDir),
		                 		UseShellExecute = false
		                 	});
		}
		
		public bool AbortDownload()
		{
			// OK means the user confirms the abort.
			return MessageBoxEx.Show(MsgStr.WouldYouAbortDownload, MsgStr.Download, MessageBoxButtons.OKCancel)
				== DialogResult.OK;
		}
	}
}
