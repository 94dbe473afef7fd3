// Stand-in for DevComponents.WpfDock (not served by any registry): the border that draws a document
// tab in a tab item's template, a plain WPF Border.
using System.Windows.Controls;

namespace DevComponents.WpfDock.Primitives
{
    public class DocumentTabBorder : Border
    {
    }
}
