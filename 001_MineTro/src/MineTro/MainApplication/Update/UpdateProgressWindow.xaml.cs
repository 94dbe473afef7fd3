using System.Windows;

namespace MineTro.MainApplication.Update
{
    /// <summary>
    /// Shows how far checking for or downloading an update has come.
    /// </summary>
    public partial class UpdateProgressWindow : Window
    {
        public UpdateProgressWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Without a known percentage the bar runs indeterminate.
        /// </summary>
        public void SetProgress(string message, double percent, bool hasPercent)
        {
            statusText.Text = message;
            progressBar.IsIndeterminate = !hasPercent;
            progressBar.Value = percent;
        }
    }
}
