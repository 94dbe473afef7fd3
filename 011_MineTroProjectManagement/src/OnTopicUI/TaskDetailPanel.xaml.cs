/*
 * Shows one task's details in a panel that binds to itself and keeps a snapshot array of the
 * document's project resources current. The constructor hooks each existing resource's
 * PropertyChanged and the collection's add and remove events, all of which rebuild the snapshot,
 * and the Unloaded handler detaches them. ModifyPropertiesBeShown turns a ProgressFlyout layout
 * entry into Resources, then shows or collapses tagged children of backgroundPanel by whether
 * their tag is in the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using MineTro.Data;
using MineTro.Data.ProjectManagement;
using MineTro.Extensibility;
using MineTro.Utils;

namespace MineTro.ProjectManagement.OnTopicUI {
    /// <summary>
    /// TaskDetailPanel.xaml 的交互逻辑
    /// </summary>
    public partial class TaskDetailPanel : UserControl {

        #region props

        public TaskData TaskData { get; set; }

        private IApplicationContext ApplicationContext { get; set; }

        public ProjectResource[] ProjectResources {
            get { return (ProjectResource[])GetValue(ProjectResourcesProperty); }
            set { SetValue(ProjectResourcesProperty, value); }
        }

        public List<string> PropertiesBeShown {
            get { return (List<string>)GetValue(PropertiesBeShownProperty); }
            set { SetValue(PropertiesBeShownProperty, value); }
        }

        #endregion

        #region constructor

        public TaskDetailPanel() {
            InitializeComponent();
        }

        public TaskDetailPanel(IApplicationContext applicationContext, TaskData taskData)
            : this() {

            TaskData = taskData;
            ApplicationContext = applicationContext;
            // Binding the control to itself lets the XAML resolve ProjectResources and
            // PropertiesBeShown directly.
            DataContext = this;

            var doc = ApplicationContext.Document as Document;
            foreach (var res in doc.ProjectResources) {
                res.PropertyChanged += OnResourcePropChanged;
            }

            // Handlers are kept in locals so the same delegate instances can be removed on
            // Unloaded; a newly added resource is hooked before the snapshot refresh.
            EventHandler<GenericEventArgs<ProjectResource>> added = (sender, e) => {
                e.Value.PropertyChanged += OnResourcePropChanged;
                UpdateProjectResources();
            };

            EventHandler<GenericEventArgs<ProjectResource>> removed = (sender, e) => {
                e.Value.PropertyChanged -= OnResourcePropChanged;
                UpdateProjectResources();
            };

            doc.ProjectResources.ItemAdded += added;
            doc.ProjectResources.ItemRemoved += removed;
            Unloaded += (sender, e) => {
                foreach (var res in doc.ProjectResources) {
                    res.PropertyChanged -= OnResourcePropChanged;
                }
                doc.ProjectResources.ItemAdded -= added;
                doc.ProjectResources.ItemRemoved -= removed;
            };

            UpdateProjectResources();
        }

        private void OnResourcePropChanged(object sender, PropertyChangedEventArgs e) {
            UpdateProjectResources();
        }

        private void UpdateProjectResources() {
            var doc = ApplicationContext.Document as Document;
            // ToArray builds a new array each call, so the dependency property gets a different
            // reference and notifies its bindings.
            ProjectResources = doc.ProjectResources.ToArray();
        }

        internal void ModifyPropertiesBeShown(List<string> cachedLayout) {
            const string stringProgressFlyout = "ProgressFlyout";
            // Example: ["Name","ProgressFlyout"] gets Resources inserted at index 1, giving
            // ["Name","Resources","ProgressFlyout"], then loses ProgressFlyout; if Resources
            // already exists, ProgressFlyout is only removed. The caller's list is changed in
            // place.
            if (cachedLayout.IndexOf(stringProgressFlyout) >= 0) {
                if (cachedLayout.IndexOf("Resources") < 0) {
                    cachedLayout.Insert(cachedLayout.IndexOf(stringProgressFlyout), "Resources");
                }
                cachedLayout.Remove(stringProgressFlyout);
            }

            foreach (FrameworkElement control in this.backgroundPanel.Children) {

                // Untagged children are left at their current visibility.
                if (control.Tag == null) continue;

                if (cachedLayout.IndexOf(control.Tag.ToString()) < 0) {
                    control.Visibility = Visibility.Collapsed;
                } else {
                    control.Visibility = Visibility.Visible;
                }
            }

            // The same, now modified, list instance is stored and exposed.
            PropertiesBeShown = cachedLayout;
        }

        #endregion

        /// <summary>
        /// Registered without metadata, so both properties default to null until set.
        /// </summary>
        private static readonly DependencyProperty ProjectResourcesProperty =
            DependencyProperty.Register("ProjectResources", typeof(ProjectResource[]), typeof(TaskDetailPanel));

        private static readonly DependencyProperty PropertiesBeShownProperty =
            DependencyProperty.Register("PropertiesBeShown", typeof(List<string>), typeof(TaskDetailPanel));
    }
}
