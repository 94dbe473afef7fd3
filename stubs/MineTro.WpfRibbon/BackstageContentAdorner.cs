// Stand-in for DevComponents.WpfRibbon (not served by any registry): the adorner that lays backstage
// content over a window, tied to the application menu that opened it.
using System.Windows;
using System.Windows.Documents;

namespace DevComponents.WpfRibbon
{
    public class BackstageContentAdorner : Adorner
    {
        public BackstageContentAdorner(UIElement adornedElement, ApplicationMenu applicationMenu)
            : base(adornedElement)
        {
            ApplicationMenu = applicationMenu;
        }

        public ApplicationMenu ApplicationMenu { get; private set; }
    }
}
