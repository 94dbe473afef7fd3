using System.Windows;
using System.Windows.Controls;
using MineTro.Extensibility;

namespace MineTro.MainApplication
{
    /// <summary>
    /// A ribbon tab given to plug-ins: the tab item the window adds to its ribbon, whose content panel
    /// takes the plug-in's ribbon bars.
    /// </summary>
    public class RibbonTabWrapper : IRibbonTab
    {
        public RibbonTabWrapper(TabItem item)
        {
            Item = item;
        }

        public TabItem Item { get; private set; }

        public void Activate()
        {
            Item.IsSelected = true;
        }

        public void AddRibbonBar(IRibbonBar bar)
        {
            ((Panel)Item.Content).Children.Add((UIElement)bar);
        }
    }
}
