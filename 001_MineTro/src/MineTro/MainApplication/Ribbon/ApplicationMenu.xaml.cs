/*
 * Handles the ribbon application menu's clicks, each a self-contained action: exit the app, show a
 * modal dialog or window, open a page in the browser, or ask the main window to check for updates.
 * The only state kept here is two dependency properties for importers and exporters. Changes to
 * these are copied by hand into the two XAML lists. The new-file template gallery is reloaded on
 * request from other code in the assembly through a loader declared as a XAML resource. The commands
 * that plug-ins register for the application menu's area are listed as buttons.
 */
namespace MineTro.MainApplication.Ribbon {
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using MineTro.MainApplication.MapGallery;
    using MineTro.Subscription;
    using MineTro.Utils;
    using MineTro.Wpf;
    using MineTro.Extensibility;
    using System.Collections.Generic;
    using MineTro.ErrorReporting;
    using MineTro.GUI.Dialogs;
    using MineTro.MainApplication.Controls;
    using MineTro.Common;
    using MineTro.Gui;

    /// <summary>
    /// Interaction logic for ApplicationMenu.xaml
    /// </summary>
    public partial class ApplicationMenu: DevComponents.WpfRibbon.ApplicationMenu {

        public ApplicationMenu() {
            // Must run first, since it creates importersList, exportersList and the resources used
            // later.
            this.InitializeComponent();
            RefreshApplicationAreaCommands();
            (Application.Current.MainWindow as DocumentWindow).GuiCommandsChanged += (sender, e) => RefreshApplicationAreaCommands();
        }

        /// <summary>
        /// Lists the commands registered for UIArea.ApplicationAreaMenu, one drop-down button each,
        /// as the insert tab lists those of UIArea.Ribbon; rebuilt whenever the window's commands change.
        /// </summary>
        private void RefreshApplicationAreaCommands() {
            applicationAreaCommands.Children.Clear();
            foreach (var command in (Application.Current.MainWindow as DocumentWindow).GetGuiCommands(UIArea.ApplicationAreaMenu))
                applicationAreaCommands.Children.Add(GuiCommand.CreateNMButtonDropdown(command));
        }

        private void HandleMenuFooterExitClick(object sender, RoutedEventArgs e) {
            (Application.Current as App).ExitMineTro(0);
        }

        private void HandleMenuFooterOptionsClick(object sender, RoutedEventArgs e) {
            // Owner is the main window, so the options dialog stays above it.
            var preference = new CommonDialog(new Preference(), false) {
                Owner = Application.Current.MainWindow,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.ToolWindow,
                Title = LocalizeStringExtension.Localize("Options")
            };

            // Blocks until the options dialog closes; its result is ignored.
            preference.ShowDialog();
        }

        private void HandleMenuHelpClick(object sender, RoutedEventArgs e) {
            const string RootHtmlHelpFileName = @"Default.html";

            // Help is looked up beside the executable, for example …\Bin\App.exe gives
            // …\Bin\Default.html.
            var helpDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var rootHelpPath = Path.Combine(helpDirectory, RootHtmlHelpFileName);
            Shell.OpenWebBrowser(rootHelpPath);
        }

        private void HandleLogoutClick(object sender, RoutedEventArgs e)
        {
            ((Application.Current.MainWindow as DocumentWindow)).CheckForUpdates(false);
        }

        private void HandleForumClick(object sender, RoutedEventArgs e) {
            // The forum, tutorial, account and support handlers each open a fixed address in the
            // browser.
            Shell.OpenWebBrowser(@"http://forum.MineTro.com/");
        }

        private void HandleTutorialClick(object sender, RoutedEventArgs e) {
            Shell.OpenWebBrowser(@"http://www.MineTro.com/tutorials/");
        }

        private void HandleWebsiteClick(object sender, RoutedEventArgs e) {
            // Unlike the fixed pages, this address is read from Distributor.Instance on every
            // click.
            Shell.OpenWebBrowser(Distributor.Instance.WebsiteUrl);
        }

        private void HandleFeedbackClick(object sender, RoutedEventArgs e) {
            Feedback.ShowFeedbackWindow();
        }

        private void HandleFooterUserAccountClick(object sender, RoutedEventArgs e) {
            Shell.OpenWebBrowser(@"https://account.minetro.com/account/");
        }

        private void HandleMenuAboutClick(object sender, RoutedEventArgs e) {
            // The licence window is owned by whichever window hosts this menu.
            global::LicenseManager.ShowLicenseInformation(Window.GetWindow(this));
        }

        /// <summary>
        /// The list shows these items only through OnPropertyChanged, which assigns them to the
        /// list; no XAML binding is used.
        /// </summary>
        public IEnumerable<IFileConverter> Importers {
            get { return (IEnumerable<IFileConverter>)GetValue(ImportersProperty); }
            set { SetValue(ImportersProperty, value); }
        }
        /// <summary>
        /// The null default leaves importersList empty until a collection is assigned.
        /// </summary>
        public static readonly DependencyProperty ImportersProperty =
            DependencyProperty.Register("Importers", typeof(IEnumerable<IFileConverter>), typeof(ApplicationMenu), new UIPropertyMetadata(null));

        public IEnumerable<IFileConverter> Exporters {
            get { return (IEnumerable<IFileConverter>)GetValue(ExportersProperty); }
            set { SetValue(ExportersProperty, value); }
        }
        public static readonly DependencyProperty ExportersProperty =
            DependencyProperty.Register("Exporters", typeof(IEnumerable<IFileConverter>), typeof(ApplicationMenu), new UIPropertyMetadata(null));

        /// <summary>
        /// Runs for every dependency property change; only Importers and Exporters are acted on,
        /// after base handling.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);
            if (e.Property == ImportersProperty) {
                this.importersList.ItemsSource = this.Importers;
            }
            if (e.Property == ExportersProperty) {
                this.exportersList.ItemsSource = this.Exporters;
            }
        }

        internal void ReloadTemplateGallery() {
            // FindResource searches from this menu upward and throws if the key is missing.
            var mapLoader = FindResource("mapLoaderForTemplatesOfNewFile") as MapLoaderForTemplatesOfNewFile;
            mapLoader.Reload();
        }

        private void HandleMenuSupportClick(object sender, RoutedEventArgs e)
        {
            Shell.OpenWebBrowser(@"https://support.minetro.com/");
        }
    }
}
