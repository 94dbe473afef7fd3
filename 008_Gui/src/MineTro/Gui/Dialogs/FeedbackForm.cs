using System;
using System.Linq;
using System.Windows.Forms;

namespace MineTro.GUI.Dialogs
{
    /// <summary>
    /// Asks for a feedback or defect message; the files listed in Attachments are sent with it.
    /// </summary>
    public class FeedbackForm : Form
    {
        private readonly TextBox textMessage = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private readonly ListBox listAttachments = new ListBox { Dock = DockStyle.Bottom, Height = 60 };
        private bool isDefect;

        public FeedbackForm()
        {
            var buttonSend = new Button { Text = MsgStr.Send, DialogResult = DialogResult.OK };
            var buttonCancel = new Button { Text = MsgStr.Cancel, DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(buttonCancel);
            buttons.Controls.Add(buttonSend);

            Controls.Add(textMessage);
            Controls.Add(listAttachments);
            Controls.Add(buttons);
            AcceptButton = buttonSend;
            CancelButton = buttonCancel;
            Text = MsgStr.Feedback;
            Width = 480;
            Height = 360;
            StartPosition = FormStartPosition.CenterParent;
        }

        public bool IsDefect
        {
            get { return isDefect; }
            set
            {
                isDefect = value;
                Text = value ? MsgStr.ReportDefect : MsgStr.Feedback;
            }
        }

        public string Message
        {
            get { return textMessage.Text; }
        }

        public string[] Attachments
        {
            get { return listAttachments.Items.Cast<string>().ToArray(); }
            set
            {
                listAttachments.Items.Clear();
                listAttachments.Items.AddRange(value);
            }
        }

        /// <summary>
        /// The message as it is sent: what it is (feedback or a defect), then the text typed.
        /// </summary>
        public string GetFeedbackMessage()
        {
            return Text + Environment.NewLine + Message;
        }
    }
}
