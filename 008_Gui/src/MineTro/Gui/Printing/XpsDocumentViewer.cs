using System;
using System.Printing;
using System.Windows.Controls;

namespace MineTro.Gui.Printing
{
    /// <summary>
    /// The document viewer of the print preview: its print button raises PrintCommand, so that the
    /// print dialog prints with its own settings, and it keeps the file, title and queue the
    /// preview was made for.
    /// </summary>
    public class XpsDocumentViewer : DocumentViewer
    {
        public event EventHandler PrintCommand;

        public string XpsFile { get; set; }

        public string Title { get; set; }

        public PrintQueue PrintQueue { get; set; }

        protected override void OnPrintCommand()
        {
            var handler = PrintCommand;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
