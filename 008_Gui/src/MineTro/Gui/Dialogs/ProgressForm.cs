using System.Windows.Forms;
using MineTro.Utils;

namespace MineTro.GUI.Dialogs
{
    /// <summary>
    /// Shows a status text and a running progress bar until it is closed; Cancel hands the user's wish
    /// to stop on to the caller's callback and closes the form.
    /// </summary>
    public class ProgressForm : Form
    {
        private readonly Label labelStatus = new Label { Dock = DockStyle.Top, Height = 32 };
        private VoidTarget cancel;

        public ProgressForm()
        {
            var progress = new ProgressBar { Style = ProgressBarStyle.Marquee, Dock = DockStyle.Top };
            var buttonCancel = new Button { Text = MsgStr.Cancel, Dock = DockStyle.Bottom };
            buttonCancel.Click += delegate
            {
                if (cancel != null)
                    cancel();
                Close();
            };

            Controls.Add(progress);
            Controls.Add(labelStatus);
            Controls.Add(buttonCancel);
            CancelButton = buttonCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            Width = 360;
            Height = 130;
            StartPosition = FormStartPosition.CenterParent;
        }

        public string StatusText
        {
            get { return labelStatus.Text; }
            set { labelStatus.Text = value; }
        }

        public DialogResult ShowDialog(VoidTarget onCancel)
        {
            cancel = onCancel;
            return ShowDialog();
        }
    }
}
