/*
 * Contract for supplying a drawing image that represents a given hyperlink.
 */
using System.Drawing;
using MineTro.Data;

namespace MineTro.GUI {
    interface IHyperlinkImageProvider {
        Image GetImageForHyperlink(NMHyperlink link);
    }
}
