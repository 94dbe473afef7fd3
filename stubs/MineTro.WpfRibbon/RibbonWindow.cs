// Stand-in for DevComponents.WpfRibbon (not served by any registry): the window that hosts a ribbon.
using System.Windows;

namespace DevComponents.WpfRibbon
{
    public class RibbonWindow : Window
    {
    }
}
