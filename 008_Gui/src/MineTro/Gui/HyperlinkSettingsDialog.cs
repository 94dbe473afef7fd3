using System.Windows.Forms;
using MineTro.Data;

namespace MineTro.GUI
{
    /// <summary>
    /// The dialog that edits a branch's hyperlinks: shows the hyperlink settings control over the
    /// branch until it is closed.
    /// </summary>
    public class HyperlinkSettingsDialog : Form
    {
        readonly HyperlinkSettingsControl settings = new HyperlinkSettingsControl();

        public HyperlinkSettingsDialog()
        {
            Text = MsgStr.Hyperlink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            settings.Dock = DockStyle.Fill;
            Controls.Add(settings);
            settings.Init();
        }

        public void EditBranch(NMMapBranch branch)
        {
            EditBranch(branch, null);
        }

        public void EditBranch(NMMapBranch branch, NMHyperlink selectedLink)
        {
            settings.EditHyperlinks(branch, selectedLink);
            ShowDialog();
        }
    }
}
