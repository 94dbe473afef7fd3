using System;
using System.Windows;
using System.Windows.Controls;

namespace MineTro.MediaLibrary
{
    /// <summary>
    /// Tells that updates of the media library are available, and asks to install them.
    /// </summary>
    public partial class UpdateAvailableBanner : UserControl
    {
        public UpdateAvailableBanner()
        {
            InitializeComponent();
            _message.Text = "Updates for the media library are available.".Localize();
            _installButton.Content = "Install".Localize();
        }

        public event EventHandler PerformInstall;

        private void installButton_Click(object sender, RoutedEventArgs e)
        {
            if (PerformInstall != null)
            {
                PerformInstall(this, EventArgs.Empty);
            }
        }
    }
}
