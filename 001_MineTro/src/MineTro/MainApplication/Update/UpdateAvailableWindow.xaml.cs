using System;
using System.Windows;

namespace MineTro.MainApplication.Update
{
    /// <summary>
    /// Tells that an update is available and lets the user install it now, when exiting, or read
    /// about it first.
    /// </summary>
    public partial class UpdateAvailableWindow : Window
    {
        public static readonly DependencyProperty NewVersionProperty = DependencyProperty.Register("NewVersion", typeof(string), typeof(UpdateAvailableWindow));
        public static readonly DependencyProperty DownloadSizeProperty = DependencyProperty.Register("DownloadSize", typeof(string), typeof(UpdateAvailableWindow));
        public static readonly DependencyProperty IsMoreInfoEnabledProperty = DependencyProperty.Register("IsMoreInfoEnabled", typeof(bool), typeof(UpdateAvailableWindow));

        public event EventHandler InstallNowClicked;
        public event EventHandler InstallWhenExitClicked;
        public event EventHandler MoreInfoClicked;

        public UpdateAvailableWindow()
        {
            InitializeComponent();
        }

        public string NewVersion
        {
            get { return (string)GetValue(NewVersionProperty); }
            set { SetValue(NewVersionProperty, value); }
        }

        public string DownloadSize
        {
            get { return (string)GetValue(DownloadSizeProperty); }
            set { SetValue(DownloadSizeProperty, value); }
        }

        public bool IsMoreInfoEnabled
        {
            get { return (bool)GetValue(IsMoreInfoEnabledProperty); }
            set { SetValue(IsMoreInfoEnabledProperty, value); }
        }

        private void OnInstallNowClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            InstallNowClicked.RaiseEvent(this, EventArgs.Empty);
        }

        private void OnInstallWhenExitClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            InstallWhenExitClicked.RaiseEvent(this, EventArgs.Empty);
        }

        private void OnMoreInfoClick(object sender, RoutedEventArgs e)
        {
            MoreInfoClicked.RaiseEvent(this, EventArgs.Empty);
        }
    }
}
