// Stand-in for DevComponents.WPF.Controls (not served by any registry): the tree control, a WPF
// TreeView of AdvTreeNode items that raises SelectionChanged when its selected item changes and can
// expand itself down to a level or to an item.
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    public class AdvTree : TreeView
    {
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvTree));

        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// Expands every node above the given level (1 expands the top nodes only).
        /// </summary>
        public void ExpandToLevel(int level)
        {
            ExpandItems(this, level);
        }

        /// <summary>
        /// The node that shows the item; with deep, the nodes below the top level are searched too.
        /// </summary>
        public AdvTreeNode ContainerFromItem(object item, bool deep)
        {
            return FindContainer(this, item, deep);
        }

        /// <summary>
        /// Expands the nodes above the item, brings it into view and selects it when select is set.
        /// </summary>
        public void ExpandToItem(object item, AdvTreeNodeSearchMethod searchMethod, bool select)
        {
            AdvTreeNode node = ContainerFromItem(item, true);
            if (node == null)
                return;
            for (var parent = ItemsControlFromItemContainer(node) as AdvTreeNode; parent != null;
                 parent = ItemsControlFromItemContainer(parent) as AdvTreeNode)
            {
                parent.IsExpanded = true;
            }
            if (select)
                node.IsSelected = true;
            node.BringIntoView();
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new AdvTreeNode();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is AdvTreeNode;
        }

        private static void ExpandItems(ItemsControl parent, int levels)
        {
            if (levels <= 0)
                return;
            foreach (object item in parent.Items)
            {
                var node = parent.ItemContainerGenerator.ContainerFromItem(item) as AdvTreeNode;
                if (node == null)
                    continue;
                node.IsExpanded = true;
                node.PrepareItemsHost();
                ExpandItems(node, levels - 1);
            }
        }

        private static AdvTreeNode FindContainer(ItemsControl parent, object item, bool deep)
        {
            var node = parent.ItemContainerGenerator.ContainerFromItem(item) as AdvTreeNode;
            if (node != null || !deep)
                return node;
            foreach (object child in parent.Items)
            {
                var childNode = parent.ItemContainerGenerator.ContainerFromItem(child) as AdvTreeNode;
                if (childNode != null && (node = FindContainer(childNode, item, true)) != null)
                    return node;
            }
            return null;
        }
    }
}
