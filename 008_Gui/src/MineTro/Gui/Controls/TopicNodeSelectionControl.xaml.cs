/*
 * Lets the user pick a topic from a tree of maps and exposes the choice through the
 * SelectedTopicNode dependency property. A tree selection change writes SelectedTopicNode, and a
 * picked map stands for its root topic. After the template is applied, a queued call expands the
 * tree down to the current selection. Level-0 topics are looked up as their map, because that is
 * the item the tree holds for them.
 */
using System;
using System.Linq;
using System.Windows;
using DevComponents.WPF.Controls;

namespace MineTro.Gui.Controls
{
    using Data;

    /// <summary>
    /// Interaction logic for TopicNodeSelectionControl.xaml
    /// </summary>
    public partial class TopicNodeSelectionControl
    {
        /// <summary>
        /// Registered with a null default; nothing in this code-behind reads it.
        /// </summary>
        public static readonly DependencyProperty ApplicationContextProperty = DependencyProperty.Register(
            "ApplicationContext", typeof (Extensibility.IApplicationContext), typeof (TopicNodeSelectionControl),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Defaults to null, so EnsureIsSelectedTopicVisible only expands two levels until a topic
        /// is set.
        /// </summary>
        public static readonly DependencyProperty SelectedTopicNodeProperty = DependencyProperty.Register(
            "SelectedTopicNode", typeof (TopicNode), typeof (TopicNodeSelectionControl), new UIPropertyMetadata(null));

        public TopicNodeSelectionControl()
        {
            InitializeComponent();
            // Making the control its own DataContext lets its markup bind straight to
            // ApplicationContext and SelectedTopicNode.
            DataContext = this;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();


            // Queued rather than called directly, so the expansion runs after template application
            // has finished, at data-binding priority.
            Dispatcher.BeginInvoke(new Action(EnsureIsSelectedTopicVisible),
                                   System.Windows.Threading.DispatcherPriority.DataBind);
        }


        public Extensibility.IApplicationContext ApplicationContext
        {
            get { return (Extensibility.IApplicationContext) GetValue(ApplicationContextProperty); }
            set { SetValue(ApplicationContextProperty, value); }
        }

        public TopicNode SelectedTopicNode
        {
            get { return (TopicNode) GetValue(SelectedTopicNodeProperty); }
            set { SetValue(SelectedTopicNodeProperty, value); }
        }

        private void treeView_SelectionChanged(object sender, RoutedEventArgs e)
        {
            object selectedItem = treeView.SelectedItem;

            // Picking a map selects its RootTopic; any item that is neither a map nor a TopicNode
            // gives null through the as cast.
            if (selectedItem is Map)
            {
                SelectedTopicNode = ((Map) selectedItem).RootTopic;
                return;
            }
            SelectedTopicNode = selectedItem as TopicNode;
        }

        private void EnsureIsSelectedTopicVisible()
        {
            TopicNode topicNode = SelectedTopicNode;

            if (topicNode == null)
            {
                treeView.ExpandToLevel(2);
                return;
            }
            // Walks ParentHierarchy in reverse and prepares each ancestor's items host, so that
            // child containers can be found when the next ancestor is looked up.
            foreach (TopicNode parentTopicNode in Enumerable.Reverse(topicNode.ParentHierarchy))
            {
                object item = parentTopicNode;

                // A topic at level 0 appears in the tree as its map.
                if (parentTopicNode.Level == 0)
                {
                    item = parentTopicNode.Map;
                }
                var node = treeView.ContainerFromItem(item, true);
                if (node != null)
                {
                    node.PrepareItemsHost();
                }
            }
            object item1;
            // The same level-0 rule applies to the selected topic itself.
            if (SelectedTopicNode.Level != 0)
            {
                item1 = SelectedTopicNode;
            }
            else
            {
                item1 = SelectedTopicNode.Map;
            }
            var advTreeNode = treeView.ContainerFromItem(item1, true);
            // The tree is expanded only when a container was found for the item.
            if (advTreeNode != null)
            {
                treeView.ExpandToItem(item1, AdvTreeNodeSearchMethod.DepthFirst, true);
                return;
            }
            // If no container is found, nothing is expanded, and the method breaks into the
            // debugger only when one is attached.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
        }
    }
}
