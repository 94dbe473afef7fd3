// Stand-in for DevComponents.WpfRibbon (not served by any registry): the ribbon, its tabs in a tab
// control, with the application menu.
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WpfRibbon
{
    public class Ribbon : TabControl
    {
        public static readonly DependencyProperty ApplicationMenuProperty = DependencyProperty.Register("ApplicationMenu", typeof(ApplicationMenu), typeof(Ribbon));

        public ApplicationMenu ApplicationMenu
        {
            get { return (ApplicationMenu)GetValue(ApplicationMenuProperty); }
            set { SetValue(ApplicationMenuProperty, value); }
        }
    }
}
