using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// An item of a <see cref="TreeViewMultiSelect"/>. The tree adds each item selected with Ctrl
    /// held to its selection; a plain click leaves the clicked item as the only selected one.
    /// </summary>
    public class TreeViewItemMultiSelect : TreeViewItem
    {
        private readonly TreeViewMultiSelect tree;

        public TreeViewItemMultiSelect(TreeViewMultiSelect tree)
        {
            this.tree = tree;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItemMultiSelect(tree);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (!IsMouseOverHeader(e))
                return;
            if (!TreeViewMultiSelect.IsControlKeyDown)
                tree.ResetMultiSelectedItems();
        }

        private bool IsMouseOverHeader(MouseButtonEventArgs e)
        {
            // Clicks that bubble up from the item's children belong to those children.
            for (var element = e.OriginalSource as DependencyObject; element != null; element = System.Windows.Media.VisualTreeHelper.GetParent(element))
            {
                if (element is TreeViewItem)
                    return element == this;
            }
            return false;
        }
    }
}
