/*
 * Last step of an upload: shows the address where the uploaded document can be viewed, opens it
 * in the browser on a click, and issues DialogCommands.OK from its button.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace MineTro.Connect
{
    public partial class UploadFinished : UserControl
    {
        public static readonly DependencyProperty TargetUriProperty = DependencyProperty.Register("TargetUri", typeof(string), typeof(UploadFinished), new UIPropertyMetadata(null));

        public string TargetUri
        {
            get { return (string) GetValue(TargetUriProperty); }
            set { SetValue(TargetUriProperty, value); }
        }

        public UploadFinished()
        {
            InitializeComponent();
        }

        void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
