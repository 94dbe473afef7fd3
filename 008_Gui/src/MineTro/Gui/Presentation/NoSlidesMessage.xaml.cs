/*
 * Dialog window with three buttons, each of which closes the window first: one then opens a web
 * address in the browser, one raises StartWalkthroughClicked for subscribers, and one only closes.
 */
using System;
using MineTro.Utils;
using MineTro;
using System.Windows;
namespace MineTro.Gui.Presentation
{
    /// <summary>
    ///     Interaction logic for NoSlidesMessage.xaml
    /// </summary>
    public partial class NoSlidesMessage
    {
        public NoSlidesMessage()
        {
            InitializeComponent();
        }

        private void BtnVisitLinkClick(object sender, RoutedEventArgs e)
        {
            Close();
            Shell.OpenWebBrowser("http://www.minetro.com/");
        }

        private void BtnStartClick(object sender, RoutedEventArgs e)
        {
            Close();
            // Raised after Close, so subscribers act once the dialog has gone.
            StartWalkthroughClicked.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised only by the start button's handler.
        /// </summary>
        public event EventHandler StartWalkthroughClicked;


        private void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
