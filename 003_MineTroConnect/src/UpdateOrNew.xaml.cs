/*
 * Asks what to do with a document that the service already holds: replace it, or upload this
 * one as a new document. Each button raises its event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MineTro.Connect
{
    public partial class UpdateOrNew : UserControl
    {
        public event EventHandler ReplaceDocument;

        public event EventHandler UploadAsNewDocument;

        public UpdateOrNew()
        {
            InitializeComponent();
        }

        void OnReplaceDocumentClicked(object sender, RoutedEventArgs e)
        {
            if (ReplaceDocument != null)
                ReplaceDocument(this, EventArgs.Empty);
        }

        void OnUploadAsNewDocumentClicked(object sender, RoutedEventArgs e)
        {
            if (UploadAsNewDocument != null)
                UploadAsNewDocument(this, EventArgs.Empty);
        }
    }
}
