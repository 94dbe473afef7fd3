// Stand-in for DevComponents.WpfRibbon (not served by any registry): the content of a ribbon tab,
// its ribbon bars side by side.
using System.Windows.Controls;

namespace DevComponents.WpfRibbon
{
    public class RibbonBarPanel : StackPanel
    {
        public RibbonBarPanel()
        {
            Orientation = Orientation.Horizontal;
        }
    }
}
