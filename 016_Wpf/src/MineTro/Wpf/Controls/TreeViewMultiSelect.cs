using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MineTro.Utils;

namespace MineTro.Wpf.Controls
{
    public class TreeViewMultiSelect : TreeView
    {
        private ObservableCollection<object> itemsToSelect;
        private ItemsControl startItemsControl;
        private TreeViewItemMultiSelect previousItem = null;
        private ObservableCollection<TreeViewItemMultiSelect> selectedTreeViewItems;
        private ObservableCollection<object> selectedItems;
        private PropertyInfo isSelectionChangeActivePropertyInfo;
        private bool isInternalItemsChange = false;
        private static bool softControlKey = false;

        public TreeViewMultiSelect()
        {
            // Initialize
            itemsToSelect = new ObservableCollection<object>();

            // Subscribe to event
            itemsToSelect.CollectionChanged += ItemsToSelectCollectionChanged;

            // Property allowing to change selection of a treeviewitem
            isSelectionChangeActivePropertyInfo = typeof(TreeView).GetProperty("IsSelectionChangeActive",
                BindingFlags.NonPublic | BindingFlags.Instance);

            // Initialize item collection
            selectedItems = new ObservableCollection<object>();
          
            selectedTreeViewItems = new ObservableCollection<TreeViewItemMultiSelect>();

            // Subscribe to event on treeviewitem collection
            selectedTreeViewItems.CollectionChanged += SelectedTreeViewItemsCollectionChanged;
        }

        // Function called from TreeViewItemMultiSelect.OnItem(property)Change(PreviewMouseLeftButtonUp) methods
        public void SelectItem(object userItemToSelect)
        {
            ArrayList arrayList = new ArrayList();
            arrayList.Add(userItemToSelect);

            SelectItems(arrayList);
        }

        private void SelectItems(ArrayList userItemsToSelect)
        {
            // Be sure to be watching
            itemsToSelect.Clear();

            // Let's fill the list of items to select programmatically
            foreach (object item in userItemsToSelect)
                itemsToSelect.Add(item);

            if (itemsToSelect.Count > 0)
                selectedItems.Add(itemsToSelect[itemsToSelect.Count - 1]);

            startItemsControl = this;
            if (!SelectItemsFrom(ref startItemsControl, itemsToSelect))
                // Subscribe to be notified when every children contanier are generated
                this.ItemContainerGenerator.StatusChanged += ItemContainerGeneratorStatusChanged;
        }

        // If all the things matched - won't happen normally, just for safety
        // or - when we just need to expand and don't want to unselect the previous selected items
        internal static bool SelectItemsFrom(
            ref ItemsControl itemsControl,
            IList itemsToSelect)
        {
            var items = itemsControl.ItemsSource as IList;
            if (items == null)
                items = itemsControl.Items;

            if (itemsToSelect.Count == 0)
            {
                itemsToSelect.Clear();
                return true;                                        
            }

            if (!items.Contains(itemsToSelect[0]))
            {
                itemsToSelect.Clear();
                return true;                                        
            }

            // Get the matched item
            if (itemsControl.HasItems)
            {
                var resultContainer = itemsControl.ItemContainerGenerator.ContainerFromItem(itemsToSelect[0])
                                          as TreeViewItem;

                if (resultContainer != null)
                {
                    if (itemsToSelect.Count == 1)
                    {
                        itemsToSelect.RemoveAt(0);
                        resultContainer.IsSelected = true;
                        resultContainer.BringIntoView();
                        return true;
                    }
                        // need to expand if necessary and continue with next search
                    itemsToSelect.RemoveAt(0);                        
                    resultContainer.IsExpanded = true;
                    itemsControl = resultContainer;
                    return SelectItemsFrom(ref itemsControl, itemsToSelect);                    
                }
            }
            
            return false;
        }

        // Function called from TreeViewItemMultiSelect.OnItem(property)Change methods
        public void AddItem(TreeViewItemMultiSelect newItem)
        {
            if (!selectedTreeViewItems.Contains(newItem))
                selectedTreeViewItems.Add(newItem);
            previousItem = newItem;
        }

        public void ResetMultiSelectedItems()
        {
            var anItem = (TreeViewItemMultiSelect)typeof(TreeView).GetField("_selectedItem",
                BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);

            isSelectionChangeActivePropertyInfo.SetValue(this, true, null);
            {
                var removeItems = new TreeViewItemMultiSelect[selectedTreeViewItems.Count];
                selectedTreeViewItems.CopyTo(removeItems, 0);
                foreach (TreeViewItemMultiSelect item in removeItems)
                {
                    if (!item.Equals(anItem))
                    {
                        //Unselect However create copy no selected it collection
                        item.IsSelected = false;
                    }
                }

                // Erase collection
                selectedTreeViewItems.Clear();
                
                // But reset the selection (because of erasing)
                if (anItem != null)
                {
                    anItem.Focus();
                    anItem.IsSelected = true;
                    // Put back it in the collection
                    selectedTreeViewItems.Add(anItem);
                }
            }
            isSelectionChangeActivePropertyInfo.SetValue(this, false, null);
             
            // Save the lastitem, we never know...
            previousItem = anItem;

           
        }

        public void ClearSelectedItems()
        {
            isSelectionChangeActivePropertyInfo.SetValue(this, true, null);
            {
                var removeItems = new TreeViewItemMultiSelect[selectedTreeViewItems.Count];
                selectedTreeViewItems.CopyTo(removeItems, 0);
                foreach (TreeViewItemMultiSelect item in removeItems)
                {
                    //Unselect However create copy no selected it collection
                    item.IsSelected = false;
                }

                // Erase collection
                selectedTreeViewItems.Clear();

                if (previousItem != null)
                {
                    // But reset the selection (because of erasing)
                    previousItem.IsSelected = false;
                    previousItem = null;
                }
            }
            isSelectionChangeActivePropertyInfo.SetValue(this, false, null);
        }

        public TreeViewItemMultiSelect PreviousItem
        {
            get { return previousItem; }
        }

        //
        // Summary:
        //     Creates or identifies the element that is used to display the given item.
        //
        // Returns:
        //     TreeViewItem: The element that is used to display the given item.
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItemMultiSelect(this);
        }


        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            var selectedItem = (TreeViewItemMultiSelect)typeof(TreeView).GetField("_selectedItem",
                BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);

            isSelectionChangeActivePropertyInfo.SetValue(this, true, null);
            {
                if (selectedItem != null && !selectedTreeViewItems.Contains(selectedItem))
                {
                    if (previousItem != null)
                        // Necessary if the user use the keay to select items
                        previousItem.IsSelected = true;

                    // Add the item to the collection
                    selectedTreeViewItems.Add(selectedItem);

                    // Focus the item if necessary
                    if (IsKeyboardFocusWithin)
                        selectedItem.Focus();

                    // Save the lastitem, we never know...
                    previousItem = selectedItem;
                }
                else if (selectedItem == null)
                {
                    if (previousItem != null)
                    {
                        // Remove it from collection
                        selectedTreeViewItems.Remove(previousItem);
                        previousItem = null;
                    }

                    if (selectedTreeViewItems.Count > 0)
                        // post a message to remove the unselected items - syncmode in wpf
                        Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                       (Action)(() =>
                                                                     selectedTreeViewItems.Where(item => !item.IsSelected).ToArray().ForEach(
                                                                         item => selectedTreeViewItems.Remove(item))));
                }
                else if (selectedTreeViewItems.Contains(selectedItem))
                {
                    selectedItem.IsSelected = false;
                    // Remove it from collection and let the control decide the next selected item
                    selectedTreeViewItems.Remove(selectedItem);

                    if (previousItem != null)
                        previousItem.IsSelected = true;                    

                    previousItem = null;

                    // Focus the next selected item if necessary
                    if (IsKeyboardFocusWithin)
                        selectedItem.Focus();
                }
            }
            isSelectionChangeActivePropertyInfo.SetValue(this, false, null);

            // And do the default things
            base.OnSelectedItemChanged(e);
        }

        public ObservableCollection<object> SelectedItems { get { return selectedItems; } }
        public ObservableCollection<TreeViewItemMultiSelect> SelectedTreeViewItems { get { return selectedTreeViewItems; } }

        // Watch for the control+shift keys
        public static bool IsControlKeyDown
        {
            get
            {
                return (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            }
        }
        public static bool IsShiftKeyDown
        {
            get
            {
                return (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            }
        }

        static protected bool SoftControlKey { get { return softControlKey; } set { softControlKey = value; } }

        #region Events

        private void ItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            startItemsControl.ItemContainerGenerator.StatusChanged -= ItemContainerGeneratorStatusChanged;
            if (!SelectItemsFrom(ref startItemsControl, itemsToSelect))
                startItemsControl.ItemContainerGenerator.StatusChanged += ItemContainerGeneratorStatusChanged;
        }

        private void ItemsToSelectCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (itemsToSelect.Count == 0)
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Reset:
                        if (e.OldItems != null)
                            foreach (object item in e.OldItems)
                                if (selectedItems.Contains(item))
                                    // Remove older items
                                    selectedItems.Remove(item);
                        break;
                }
        }

        private void SelectedTreeViewItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!isInternalItemsChange) {
				List<object> selectedHeaders = new List<object>();
				List<TreeViewItemMultiSelect> selectedItemsList = new List<TreeViewItemMultiSelect>(SelectedTreeViewItems);
				foreach (TreeViewItemMultiSelect item in selectedItemsList) {
					if (item.Header != null) {
						selectedHeaders.Add(item.Header);
					} else { // some collection can pick an undefined item which has no header - remove it
						selectedTreeViewItems.Remove(item);
						continue;
					}
				}

				List<object> itemsList = new List<object>(SelectedItems);

				foreach (var e2 in itemsList) {
					if (!selectedHeaders.Contains(e2)) {
						selectedItems.Remove(e2);
					}
				}

				foreach (var o in selectedHeaders) {
					if (!selectedItems.Contains(o))
						selectedItems.Add(o);
				}
            }
            isInternalItemsChange = false;
        }

        #endregion
    }
}
