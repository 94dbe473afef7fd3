/*
 * Code behind the start panel. Its buttons open web pages in a browser, open and present a sample
 * document in the hosting window, or tell the owner to close the panel through CloseClicked. The
 * show-at-startup box is loaded from Settings.Shared.ShowStartupPanel when the panel is built, and
 * it is written back whenever the user ticks or clears it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MineTro.Gui;
using MineTro.Utils;

namespace MineTro.MainApplication
{
    /// <summary>
    /// Displays the Get Started screen.
    /// </summary>
    [DoNotObfuscate]
    public partial class GetStartedPanel
    {
        /// <summary>
        ///     The close clicked.
        /// </summary>
        public event EventHandler CloseClicked;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetStartedPanel"/> class.
        /// </summary>
        public GetStartedPanel()
        {
            // The check box must exist before its state can be set. Setting it to true raises
            // Checked, which writes the same value back to the settings.
            InitializeComponent();
            checkBoxShowOnStartup.IsChecked = Settings.Shared.ShowStartupPanel;
        }

        /// <summary>
        /// Handles the Click event of the ButtonSave control.
        /// </summary>
        /// <param name="sender">The object that published the event.</param>
        /// <param name="e">The event data.</param>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // The sample is opened through the window that contains this panel, cast to
            // DocumentWindow.
            var window = Window.GetWindow(this) as DocumentWindow;
            window.OpenSampleAndPresent();
        }

        /// <summary>
        /// Handles the Click event of the ButtonWebsite control.
        /// </summary>
        /// <param name="sender">The object that published the event.</param>
        /// <param name="e">The event data.</param>
        private void ButtonWebsite_Click(object sender, RoutedEventArgs e)
        {
            Shell.OpenWebBrowser("http://www.vendor.example/quotation-form/");
        }

        /// <summary>
        /// Handles the Checked event of the checkBoxShowOnStartup control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void checkBoxShowOnStartup_Checked(object sender, RoutedEventArgs e)
        {
            // Both Checked and Unchecked are wired to this handler, so clearing the box saves
            // false as well. A null, undecided state leaves the setting unchanged.
            if ((checkBoxShowOnStartup.IsChecked != null))
                Settings.Shared.ShowStartupPanel = ((bool)(checkBoxShowOnStartup.IsChecked));
        }

        /// <summary>
        /// Handles the Click event of the NMButtonDropDownEx2 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // The panel does not close itself; whoever subscribes to CloseClicked decides what
            // closing means.
            CloseClicked.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the Click event of the NMButtonDropDownEx1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void NavigateResourcesClick(object sender, RoutedEventArgs e)
        {
            MineTro.Utils.Shell.OpenWebBrowser("http://www.vendor.example/resource-center");
        }
    }
}
