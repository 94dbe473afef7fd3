/*
 * Keeps one observable proxy item per project resource of the current document, and each item's
 * checked state shows how many of the selected topics' task data list that resource's ID among
 * their assigned resources. When the user toggles an item, the change is written back to every
 * selected task inside one undo group. Loading or creating a document rebuilds the items from the
 * document's resource list and re-subscribes to its add and remove events. A selection change
 * reloads the task data and recounts every item. A shared isUpdating flag stops the write-back and
 * the recount from triggering each other while task property-change events fire.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MineTro.Extensibility;
using MineTro.Data;
using MineTro.Data.ProjectManagement;
using MineTro.Extensibility.ObjectModel;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;

namespace MineTro.ProjectManagement
{
    public class ResourceSelectionEditProxy : ObservableCollection<ResourceSelectionProxyItem>
    {
        /// <summary>
        /// Task data of the selected topics, each subscribed for PropertyChanged; its Count is the
        /// "all" total used to decide between checked and indeterminate.
        /// </summary>
        private List<TaskData> _selectedTaskData = new List<TaskData>();

        private IApplicationContext _applicationContext;

        private IApplicationContext ApplicationContext
        {
            get { return _applicationContext; }
            set
            {
                _applicationContext = value;
            }
        }

        /// <summary>
        /// Kept so the ItemAdded/ItemRemoved handlers can be detached from this list when another
        /// document is loaded.
        /// </summary>
        private NMList<ProjectResource> _projectResource;

        private NMList<ProjectResource> ProjectResourceList
        {
            get { return _projectResource; }
            set
            {
                _projectResource = value;
            }
        }

        public ResourceSelectionEditProxy(IApplicationContext applicationContext)
        {
            ApplicationContext = applicationContext;
            // Both document events lead to the same rebuild; the direct call below covers a
            // document that is already open when the proxy is built.
            ApplicationContext.DocumentLoaded += (_, __) => RefreshItemSourceFromLibary();
            ApplicationContext.DocumentCreated += (_, __) => RefreshItemSourceFromLibary();
            ApplicationContext.Selection.SelectedTopicNodesChanged += OnSelectedTopicChanged;

            RefreshItemSourceFromLibary();
        }

        private void RefreshItemSourceFromLibary()
        {
            // Detaching from the previous document's list first stops its add and remove events
            // from changing this collection after the switch.
            if (ProjectResourceList != null)
            {
                ProjectResourceList.ItemAdded -= ProjectResourceListItemAdded;
                ProjectResourceList.ItemRemoved -= ProjectResourceListItemRemoved;
            }

            var document = ApplicationContext.Document as Document;
            // When the current document is not a Document, the method returns after detaching and
            // leaves the existing items as they are.
            if (document == null)
                return;

            ProjectResourceList = document.ProjectResources;

            ProjectResourceList.ItemAdded += ProjectResourceListItemAdded;
            ProjectResourceList.ItemRemoved += ProjectResourceListItemRemoved;
            ResetItemSource();

            RefreshSelectedChannel();
        }

        private void ResetItemSource()
        {
            ClearItems();

            foreach (var resource in ProjectResourceList)
            {
                AddNewResourceProxyToListSource(resource);
            }
        }

        private void ProjectResourceListItemRemoved(object sender, GenericEventArgs<ProjectResource> e)
        {
            // Matching is by resource reference; First throws InvalidOperationException if no
            // proxy wraps the removed resource.
            var removedResource = this.First(p => p.RelatedResource == e.Value);
            // Detaching both handlers means the removed proxy can no longer write assignments or
            // trigger recounts.
            removedResource.OnValueChanged -= CheckValueChanged;
            removedResource.RelatedResource.PropertyChanged -= OnChannelPropertyChanged;
            Remove(removedResource);
        }

        private void ProjectResourceListItemAdded(object sender, GenericEventArgs<ProjectResource> e)
        {
            AddNewResourceProxyToListSource(e.Value);
        }

        private void OnChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshItemChecked();
        }

        private void OnSelectedTopicChanged(object sender, EventArgs e)
        {
            // The selection is reloaded first so that the recount works on the newly selected task
            // data.
            RefreshSelectedChannel();
            RefreshItemChecked();
        }

        private void AddNewResourceProxyToListSource(ProjectResource resource)
        {
            var item = new ResourceSelectionProxyItem(resource);
            item.OnValueChanged += CheckValueChanged;
            RefreshItemCheckedCount(item);
            // Removing before adding keeps one subscription per resource even when a proxy for the
            // same resource was made by an earlier rebuild.
            item.RelatedResource.PropertyChanged -= OnChannelPropertyChanged;
            item.RelatedResource.PropertyChanged += OnChannelPropertyChanged;
            this.Add(item);
        }

        /// <summary>
        /// Recounts one item; for example, with 3 selected tasks and the resource ID in 2 of them,
        /// CheckedCount becomes 2, count is 3, and IsChecked ends up null.
        /// </summary>
        private void RefreshItemCheckedCount(ResourceSelectionProxyItem item)
        {
            item.CheckedCount = 0;

            int count = 0;
            foreach (var tasKData in _selectedTaskData)
            {
                // count includes tasks whose AssignedResources is null, so those tasks keep the
                // item from being fully checked.
                ++count;
                var check = tasKData.AssignedResources;
                if (check == null)
                    continue;
                if (check.IndexOf(item.RelatedResource.ResourceID) < 0)
                    continue;

                item.CheckedCount++;
            }

            RefreshItemChecked(count, item);
        }

        private void RefreshSelectedChannel()
        {
            foreach (var item in _selectedTaskData)
            {
                // Unsubscribing the old task data stops deselected tasks from triggering recounts.
                item.PropertyChanged -= OnChannelPropertyChanged;
            }

            _selectedTaskData.Clear();

            // Boundary and shape nodes are excluded, and nodes whose Topic is not a Topic are
            // skipped below.
            var topicNodes = ApplicationContext.Selection.SelectedTopicNodes.Where(p => !p.IsBoundary && !p.IsShape);
            foreach (var topicNode in topicNodes)
            {
                if (!(topicNode.Topic is Topic))
                    continue;

                var topic = topicNode.Topic as Topic;

                topic.TaskData.PropertyChanged += OnChannelPropertyChanged;
                _selectedTaskData.Add(topic.TaskData);
            }
        }

        /// <summary>
        /// Re-entrancy guard shared by RefreshItemChecked and UpdateChannelValue: while either one
        /// runs, the other returns at once.
        /// </summary>
        bool isUpdating = false;

        private void RefreshItemChecked()
        {
            if (isUpdating)
                return;

            isUpdating = true;
            try
            {
                foreach (var item in this)
                {
                    RefreshItemCheckedCount(item);
                }
            }
            finally
            {
                isUpdating = false;
            }
        }

        /// <summary>
        /// Maps counts to a tri-state: in none of the tasks gives false, in all of them gives true,
        /// otherwise null; with no selected tasks CheckedCount is 0, so the result is false.
        /// </summary>
        private static void RefreshItemChecked(int count, ResourceSelectionProxyItem item)
        {
            if (item.CheckedCount == 0)
            {
                item.IsChecked = false;
                return;
            }

            if (item.CheckedCount == count)
            {
                item.IsChecked = true;
                return;
            }

            item.IsChecked = null;
        }

        /// <summary>
        /// Splits a '|'-separated ID set; null or empty input gives an empty array.
        /// </summary>
        private string[] SplitResourceIDStringSet(string source)
        {
            if (!string.IsNullOrEmpty(source))
                return source.Split('|');

            return
                new string[] { };
        }

        private void CheckValueChanged(object sender, EventArgs e)
        {
            UpdateChannelValue(sender as ResourceSelectionProxyItem);
        }

        private void UpdateChannelValue(ResourceSelectionProxyItem item)
        {
            if (isUpdating)
                return;

            isUpdating = true;
            try
            {
                // An indeterminate (null) state writes nothing.
                if (item.IsChecked == null)
                    return;

                // The undo group is keyed to the first selected node and covers all selected
                // tasks, so one undo reverts the whole toggle; with no TopicNode selected nothing
                // is written.
                var topicNode = ApplicationContext.Selection.SelectedTopicNodes.FirstOrDefault() as TopicNode;
                if (topicNode == null)
                    return;

                using (var undo = UndoManager.BeginGroup(topicNode))
                {
                    foreach (var taksData in _selectedTaskData)
                    {
                        if (item.IsChecked.Value)
                        {
                            // A new array is assigned instead of changing the existing one, so the
                            // AssignedResources setter runs on every change.
                            if (taksData.AssignedResources == null)
                                taksData.AssignedResources = new string[] { item.RelatedResource.ResourceID };
                            else
                            {
                                var taskResoueceIDArray = new List<string>(taksData.AssignedResources);
                                // Tasks that already hold the ID are skipped, so no duplicates are
                                // added.
                                if (taskResoueceIDArray.IndexOf(item.RelatedResource.ResourceID) >= 0)
                                    continue;
                                taskResoueceIDArray.Add(item.RelatedResource.ResourceID);
                                taksData.AssignedResources = taskResoueceIDArray.ToArray();
                            }
                        }
                        else
                        {
                            if (taksData.AssignedResources == null)
                                continue;

                            var taskResoueceIDArray = new List<string>(taksData.AssignedResources);
                            // List.Remove drops only the first occurrence of the ID.
                            if (taskResoueceIDArray.IndexOf(item.RelatedResource.ResourceID) >= 0)
                            {
                                taskResoueceIDArray.Remove(item.RelatedResource.ResourceID);
                                taksData.AssignedResources = taskResoueceIDArray.ToArray();
                            }
                        }
                    }
                }
            }
            finally
            {
                isUpdating = false;
            }
        }

        /// <summary>
        /// Splits a '|'-joined set, removes the first matching entry and joins the rest again; for
        /// example, "a|b|c" without "b" gives "a|c".
        /// </summary>
        private string RemoveResourceIDFromResourceUIDSet(string set, string removedResourceUID)
        {
            var splitedIDs = new List<string>(set.Split('|'));

            splitedIDs.Remove(removedResourceUID);

            return string.Join("|", splitedIDs.ToArray());
        }
    }
}
