using System.Windows;
using System.Windows.Xps.Packaging;

namespace MineTro.Gui.Printing
{
    /// <summary>
    /// A window that shows the pages of an XPS document before they are printed.
    /// </summary>
    public class PrintPreview : Window
    {
        internal readonly XpsDocumentViewer viewer = new XpsDocumentViewer();

        private XpsDocument _document;

        public PrintPreview()
        {
            Width = 800;
            Height = 600;
            ShowInTaskbar = false;
            Content = viewer;
        }

        public XpsDocumentViewer Viewer
        {
            get { return viewer; }
        }

        /// <summary>
        /// The document shown; its pages go to the viewer. The caller closes it.
        /// </summary>
        public XpsDocument Document
        {
            get { return _document; }
            set
            {
                _document = value;
                viewer.Document = value != null ? value.GetFixedDocumentSequence() : null;
            }
        }
    }
}
