// Stand-in for DevComponents.WpfRibbon (not served by any registry): a row of related ribbon buttons.
using System.Windows.Controls;

namespace DevComponents.WpfRibbon
{
    public class GroupPanel : StackPanel
    {
        public GroupPanel()
        {
            Orientation = Orientation.Horizontal;
        }
    }
}
