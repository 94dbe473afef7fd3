/*
 * Frame of the upload dialog: the logo, the last error text, the current step's control as its
 * content, and a Cancel button that issues DialogCommands.Cancel.
 */
using System.Windows;
using System.Windows.Controls;

namespace MineTro.Connect
{
    public partial class HostControl : ContentControl
    {
        public static readonly DependencyProperty ErrorTextProperty = DependencyProperty.Register("ErrorText", typeof(string), typeof(HostControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Shown above the content; null hides it.
        /// </summary>
        public string ErrorText
        {
            get { return (string) GetValue(ErrorTextProperty); }
            set { SetValue(ErrorTextProperty, value); }
        }

        public HostControl()
        {
            InitializeComponent();
        }
    }
}
