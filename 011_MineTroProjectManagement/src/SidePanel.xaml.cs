/*
 * Code-behind for a side panel that edits the current task's duration and the project resources
 * assigned to it. The constructor that takes the application context stores it and binds the panel
 * to a lazily created TaskDataEditProxy, which most handlers go through. Duration buttons forward
 * straight to proxy methods. Resource rows switch between display and inline edit mode, and
 * entering edit mode on one row turns it off on every other row. Adding or removing a resource
 * changes the document's resource list, and removal also strips that resource from every topic's
 * assignments inside one undo group.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MineTro.Data.ProjectManagement;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Utils;
using MineTro.Wpf.Controls;

namespace MineTro.ProjectManagement
{
    /// <summary>
    /// Interaction logic for SidePanel.xaml
    /// </summary>
    public partial class SidePanel
    {
        /// <summary>
        /// Non-null while a report window is open; the window's Closed handler sets it back to
        /// null.
        /// </summary>
        private ProjectReportWindow _projectReportWindow;
        /// <summary>
        /// Set only by the constructor that takes a context.
        /// </summary>
        private IApplicationContext _applicationContext;

        public SidePanel()
        {
            InitializeComponent();
        }

        public SidePanel(IApplicationContext applicationContext)
            : this()
        {
            _applicationContext = applicationContext;
            // Reading the property here creates the proxy, so it must come after the context is
            // stored, because the proxy receives the context when it is created.
            DataContext = TaskDataEditProxy;
        }

        private TaskDataEditProxy _taskDataEditProxy;

        private TaskDataEditProxy TaskDataEditProxy
        {
            get
            {
                // Created on first read and reused afterwards, so the DataContext and all handlers
                // share one proxy instance.
                return _taskDataEditProxy ??
                    (_taskDataEditProxy = new TaskDataEditProxy(_applicationContext));
            }
        }

        private void DurationEditorDurationIncreaseActionRequested(object sender, MouseButtonEventArgs e)
        {
            // The sender's Tag text is passed as the increment, and the proxy decides how to
            // interpret it.
            TaskDataEditProxy.IncreaseCurrentTaskDuration(((Control)sender).Tag.ToString());
        }

        private void DurationEditorFullDurationActionRequested(object sender, EventArgs e)
        {
            TaskDataEditProxy.IncreaseTotalOfCurrentTaskDuration();
        }

        private void DurationEditorResetActionRequested(object sender, EventArgs e)
        {
            TaskDataEditProxy.ResetCurrentTaskDuration();
        }

        private void DurationEditorMinimalDurationActionRequested(object sender, EventArgs e)
        {
            TaskDataEditProxy.ResetCurrentTaskDurationToMinimal();
        }

        private void ProjectReportButtonClick(object sender, RoutedEventArgs e)
        {
            if (_applicationContext.Document == null)
            {
                return;
            }

            // A click while a report window is already open does nothing, so at most one window is
            // shown.
            if (_projectReportWindow != null)
            {
                return;
            }

            _projectReportWindow = new ProjectReportWindow(_applicationContext);
            // Clearing the field on close lets the next click open a fresh window.
            _projectReportWindow.Closed += (o, args) => _projectReportWindow = null;
            _projectReportWindow.Owner = Application.Current.MainWindow;
            _projectReportWindow.Show();
        }

        private void EditClick(object sender, RoutedEventArgs e)
        {
            // The routed Source is the clicked Button, and its DataContext is the row's proxy
            // item.
            var button = e.Source as Button;

            var proxyItem = button.DataContext as ResourceSelectionProxyItem;

            proxyItem.IsInEditing = true;

            DisableAllOtherEditors(proxyItem);
            // Finds the TextBox named EditName inside this item's generated container so the user
            // can type immediately.
            FindVisualChild<TextBox>(proxyItem, "EditName").Focus();
        }

        private void DisableAllOtherEditors(ResourceSelectionProxyItem proxyItem)
        {
            // Reference comparison skips only the passed item; every other item leaves edit mode.
            foreach (var resourceItem in TaskDataEditProxy.ResourcesSelectionProxy)
            {
                if (proxyItem == resourceItem)
                {
                    continue;
                }
                resourceItem.IsInEditing = false;
            }
        }

        private void CancelEditClick(object sender, RoutedEventArgs e)
        {
            var button = e.Source as Button;

            var proxyItem = button.DataContext as ResourceSelectionProxyItem;

            proxyItem.IsInEditing = false;
        }

        private void AddNewResourceClick(object sender, RoutedEventArgs e)
        {
            var document = _applicationContext.Document as Document;
            if (document == null)
            {
                return;
            }

            var resource = document.CreateProjectResource();
            document.ProjectResources.Add(resource);

            // Relies on the proxy already exposing an item for the resource just added; First
            // throws if no such item exists.
            var proxyItem = TaskDataEditProxy.ResourcesSelectionProxy.First(rsp => rsp.RelatedResource == resource);
            proxyItem.IsInEditing = true;

            DisableAllOtherEditors(proxyItem);
        }

        private T FindVisualChild<T>(ResourceSelectionProxyItem proxyItem, string name)
            where T : FrameworkElement
        {
            // ContainerFromItem yields null when no container is generated, and the overload below
            // then returns null.
            var container = resourceList.ItemContainerGenerator.ContainerFromItem(proxyItem);
            return FindVisualChild<T>(container, name);
        }

        /// <summary>
        /// Finds the first element of type T with the given name below parent in the visual tree.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject parent, string name)
            where T : FrameworkElement
        {
            if (parent == null)
            {
                return null;
            }

            // Depth-first search: each child's name is checked before descending into it, so the
            // first match in pre-order wins.
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                var element = child as T;
                if (element != null && element.Name == name)
                {
                    return element;
                }

                element = FindVisualChild<T>(child, name);
                if (element != null)
                {
                    return element;
                }
            }

            return null;
        }

        /// <summary>
        /// Selects/Deselects Resource on TextBlock's MouseLeftButtonUp  
        /// </summary>
        private void TextBlockMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Selection toggling is ignored when no task is being edited.
            if (!TaskDataEditProxy.HasEditTarget)
            {
                return;
            }

            var textBlock = e.Source as TextBlock;

            var proxyItem = textBlock.DataContext as ResourceSelectionProxyItem;

            // A null state counts as unchecked, so null or false becomes true and true becomes
            // false.
            proxyItem.IsChecked = !(proxyItem.IsChecked ?? false);
        }

        private void RemoveResourceClick(object sender, RoutedEventArgs e)
        {
            var document = _applicationContext.Document as Document;
            if (document == null)
            {
                return;
            }

            // Nothing changes unless the user answers Yes.
            if (
                MessageBox.Show(LocalizeStringExtension.Localize("Are you sure you want to remove this Resource?"), "",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            var button = e.Source as Button;

            // Groups the assignment edits and the removal so that a single undo reverts them all.
            using (UndoManager.BeginGroup(document))
            {
                var resourceItem = button.DataContext as ResourceSelectionProxyItem;

                // Each item is cast to Topic; any item that is not a Topic becomes null.
                var topics = _applicationContext.Document.Topics.Select(i => i as Topic);

// ReSharper disable once PossibleNullReferenceException
                foreach (var topic in topics)
                {
                    if (topic.TaskData.AssignedResources != null
        && topic.TaskData.AssignedResources.IndexOf(resourceItem.RelatedResource.ResourceID) >= 0)
                    {
                        // Rebuilds the array without every occurrence of the ID; for example, [a,
                        // b, a] with a removed becomes [b].
                        topic.TaskData.AssignedResources = topic.TaskData.AssignedResources
                            .Where(i => i != resourceItem.RelatedResource.ResourceID).ToArray();
                    }
                }

                // The resource is removed only after all topic references to it have been cleared,
                // inside the same undo group.
                document.ProjectResources.Remove(resourceItem.RelatedResource);
            }
        }

        /// <summary>
        /// Focuses each TextBox this handler is attached to as soon as that TextBox is loaded.
        /// </summary>
        private void TextBoxLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).Focus();
        }
    }
}
