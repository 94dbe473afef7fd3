using System.Windows;
using System.Windows.Controls;

namespace MineTro.MediaLibrary
{
    /// <summary>
    /// Lists the libraries that can be installed or updated, and installs them.
    /// </summary>
    public partial class MediaLibraryInstallUpdate : UserControl
    {
        private readonly MediaLibraryInstallUpdateViewModel _vm = new MediaLibraryInstallUpdateViewModel(Plugin.LibraryFolder);

        public MediaLibraryInstallUpdate()
        {
            DataContext = _vm;
            InitializeComponent();
            _installButton.Content = "Install".Localize();
        }

        public MediaLibraryInstallUpdateViewModel Vm
        {
            get { return _vm; }
        }

        /// <summary>
        /// Loads the list of the libraries the server offers.
        /// </summary>
        public void UpateManifestAsync()
        {
            _vm.CheckForUpdateAsync();
        }

        private void installButton_Click(object sender, RoutedEventArgs e)
        {
            _vm.InstallAsync();
        }
    }
}
