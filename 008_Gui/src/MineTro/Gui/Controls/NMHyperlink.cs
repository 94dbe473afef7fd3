using System.Windows.Documents;

namespace MineTro.Gui.Controls
{
    /// <summary>
    /// A hyperlink inside the rich text of a topic, holding the link target as the text the
    /// document stores.
    /// </summary>
    public class NMHyperlink : Hyperlink
    {
        public NMHyperlink()
        {
        }

        public NMHyperlink(TextPointer start, TextPointer end)
            : base(start, end)
        {
        }

        /// <summary>
        /// The link target as stored in the document's text attributes.
        /// </summary>
        public string Uri { get; set; }
    }
}
