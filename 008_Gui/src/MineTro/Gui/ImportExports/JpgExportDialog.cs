using System;
using System.Drawing;
using System.Windows.Forms;

namespace MineTro.GUI.ImportExports
{
    /// <summary>
    /// Shows the image about to be exported as JPEG and lets the user choose its quality (1 to 100).
    /// The window keeps its place and size in the import/export settings.
    /// </summary>
    public class JpgExportDialog : Form
    {
        readonly PictureBox preview = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
        readonly TrackBar quality = new TrackBar { Dock = DockStyle.Bottom, Minimum = 1, Maximum = 100, Value = 90, TickFrequency = 10 };

        public JpgExportDialog()
        {
            Text = MsgStr.JpgQuality;
            StartPosition = FormStartPosition.CenterParent;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = MsgStr.Cancel, DialogResult = DialogResult.Cancel };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(preview);
            Controls.Add(quality);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            Rectangle bounds = ImportExportSettings.Shared.JpgExportDialogBounds;
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                StartPosition = FormStartPosition.Manual;
                Bounds = bounds;
            }
        }

        public int Quality
        {
            get { return quality.Value; }
        }

        public DialogResult ShowImage(Bitmap image)
        {
            preview.Image = image;
            return ShowDialog();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            ImportExportSettings.Shared.JpgExportDialogBounds = Bounds;
            base.OnFormClosed(e);
        }
    }
}
