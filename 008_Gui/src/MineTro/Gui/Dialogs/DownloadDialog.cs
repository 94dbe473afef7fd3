using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace MineTro.GUI.Dialogs
{
    /// <summary>
    /// Downloads a file into the temporary folder while showing its progress, then hands the local
    /// path on. Closing the dialog cancels the download.
    /// </summary>
    public class DownloadDialog : Form
    {
        readonly ProgressBar progress = new ProgressBar { Dock = DockStyle.Fill };
        readonly WebClient client = new WebClient();

        public DownloadDialog()
        {
            Text = MsgStr.Download;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(320, 24);
            Controls.Add(progress);
            client.DownloadProgressChanged += (sender, e) => progress.Value = e.ProgressPercentage;
        }

        public void Download(string url, Action<string> downloaded)
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath));
            client.DownloadFileCompleted += (sender, e) =>
            {
                Close();
                if (e.Error != null)
                    MessageBox.Show(string.Format(MsgStr.CouldNotOpen_FILE_, url), MsgStr.Problem);
                else if (!e.Cancelled)
                    downloaded(file);
            };
            client.DownloadFileAsync(new Uri(url), file);
            Show();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            client.CancelAsync();
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                client.Dispose();
            base.Dispose(disposing);
        }
    }
}
