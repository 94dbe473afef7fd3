// Stand-in for DevComponents.WpfRibbon (not served by any registry): the full-window content shown
// for the application menu.
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WpfRibbon
{
    public class Backstage : ContentControl
    {
        public static readonly DependencyProperty ApplicationMenuProperty = DependencyProperty.Register("ApplicationMenu", typeof(ApplicationMenu), typeof(Backstage));

        public ApplicationMenu ApplicationMenu
        {
            get { return (ApplicationMenu)GetValue(ApplicationMenuProperty); }
            set { SetValue(ApplicationMenuProperty, value); }
        }
    }
}
