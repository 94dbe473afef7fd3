// Stand-in for DevComponents.WPF.Controls (not served by any registry): a node of AdvTree, a tree
// view item that can make the containers of its children before it is shown.
using System.Windows.Controls;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    public class AdvTreeNode : TreeViewItem
    {
        /// <summary>
        /// Applies the node's template and makes the panel that hosts its children generate their
        /// containers, so that they can be found by item.
        /// </summary>
        public void PrepareItemsHost()
        {
            ApplyTemplate();
            var itemsPresenter = GetTemplateChild("ItemsHost") as ItemsPresenter;
            if (itemsPresenter == null)
                return;
            itemsPresenter.ApplyTemplate();
            if (VisualTreeHelper.GetChildrenCount(itemsPresenter) == 0)
                return;
            var panel = VisualTreeHelper.GetChild(itemsPresenter, 0) as Panel;
            if (panel != null && panel.IsItemsHost)
            {
                // Reading the children of an items host makes its generator create them.
                int count = panel.Children.Count;
            }
        }

        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new AdvTreeNode();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is AdvTreeNode;
        }
    }
}
