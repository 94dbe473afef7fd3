// Stand-in for DevComponents.WpfRibbon (not served by any registry): a ribbon button that drops its
// items down in a popup.
using System.Windows;
using System.Windows.Media;

namespace DevComponents.WpfRibbon
{
    public class ButtonDropDown : ButtonEx
    {
        /// <summary>
        /// Closes the popups of every drop-down that holds the element, walking up the logical
        /// tree and, where it ends, the visual tree.
        /// </summary>
        public static void ClosePopup(FrameworkElement element)
        {
            DependencyObject current = element;
            while (current != null)
            {
                var dropDown = current as ButtonEx;
                if (dropDown != null && dropDown != element)
                    dropDown.IsPopupOpen = false;
                current = LogicalTreeHelper.GetParent(current) ?? (current is Visual ? VisualTreeHelper.GetParent(current) : null);
            }
        }
    }
}
