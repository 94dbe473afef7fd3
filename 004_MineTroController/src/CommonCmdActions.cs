/*
 * Static command handlers for editing a tree of topic nodes. Each command has an Executed method
 * that makes the change and a CanExecute method that sets e.CanExecute. The commands cover
 * creating children and siblings, deleting, clipboard copy/cut/paste, reordering within a parent,
 * reparenting left/right, grouping and ungrouping, and indent/outdent. Most Executed methods wrap
 * their edits in a single UndoManager group, so the edit undoes in one step. For lite subscribers,
 * creation and paste first check a 25-node limit, and Cut reuses the delete path. When the node
 * type needs it, sibling creation hands off to other DataCommands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MineTro.Data;
using MineTro.Subscription;
using MineTro.Utils;

namespace MineTro.Controller
{
    public static class CommonCmdActions
    {
        /// <summary>
        /// Supplied as the format argument of the create and create-sibling undo labels; the shown
        /// code only reads it.
        /// </summary>
        private static int createdNodeCount;

        #region Create

        /// <summary>
        /// Adds one child under the last selected node. It returns an empty list when there is no
        /// selection, when the node limit refuses, or when AddTopic returns null; otherwise the
        /// list holds the one new node.
        /// </summary>
        public static IList<TopicNode> CreateTopicNode_CmdExecuted(IEnumerable<TopicNode> selection)
        {
            var result = new List<TopicNode>();
            var node = selection.LastOrDefault();
            if (node != null)
            {
                // The limit check runs before the undo group opens, so a refused creation leaves
                // no undo entry.
                if (!PerformNaxTopicNodeNumberCheck(node))
                    return new TopicNode[0];

                using (var undoGroup = UndoManager.BeginGroup(node.TopLevelParent, string.Format(Messages.Undo_CreateTopicNode, createdNodeCount)))
                {
                    var newTopicNode = node.AddTopic(new Topic(Messages.New_Topic_Node));
                    if (newTopicNode != null)
                        result.Add(newTopicNode);
                }

            }
            return result;
        }

        /// <summary>
        /// Refuses only for lite users whose map has more than 25 nodes, showing the limit message
        /// first. With 25 nodes it passes, so one more node can still be added; with 26 it returns
        /// false.
        /// </summary>
        public static bool PerformNaxTopicNodeNumberCheck(TopicNode node)
        {
            if (SubscriptionMgr.IsLiteUser() && node.Map.AllTopicNodes.Count() > 25)
            {
                SubscriptionMgr.ShowTopicLimitMessage();
                return false;
            }
            return true;
        }

        public static void CreateTopicNode_CanExecute(IEnumerable<TopicNode> selection, CanExecuteRoutedEventArgs e)
        {
            // Enabled when any selected node can take a child, although
            // CreateTopicNode_CmdExecuted adds to the last selected node only.
            e.CanExecute = selection != null && !selection.Where(p => p.CanAddChildNode).IsEmpty();
        }

        #endregion

        #region Delete

        public static bool QueryDeleteTopicsAndRemoveLinks()
        {
            // Only Yes counts as consent; No, Cancel and closing the dialog all return false.
            return MessageBox.Show(Application.Current.MainWindow, Messages.Msg_DeleteTopic,
                                   Messages.Delete_Topic,
                                   MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public static void DeleteTopicNode_CmdExecuted(IEnumerable<TopicNode> selection)
        {
            // Keeps only deletable nodes and reduces them through TopicNode.GetTopLevelNodes
            // before anything is touched; with none left the command does nothing.
            var topLevelNodes = TopicNode.GetTopLevelNodes(selection.Where(p => p.CanDelete())).ToArray();
            if (topLevelNodes.Length == 0)
                return;

            var firstNode = topLevelNodes.First();
            using (var group = UndoManager.BeginGroup(firstNode, Messages.Undo_Delete))
            {
                // Hyperlinks into every topic of the doomed subtrees are gathered while those
                // nodes are still attached to the document.
                var allTopics = topLevelNodes.SelectMany(nd => nd.AllTopicsIncludingSelf).ToArray();
                var allLinks = firstNode.Document.GetAllInternalHyperlinksPointingToTopics(allTopics, outgoingLinksOnly: true);
                // Declining the prompt leaves the using block before any removal, so the undo
                // group closes with no changes inside it.
                if (allLinks.Count != 0 && !QueryDeleteTopicsAndRemoveLinks())
                    return;

                foreach (var parent in topLevelNodes)
                    parent.Remove();

                // Each entry maps a topic holding links (Key) to the links it holds (Value); those
                // links are stripped after the nodes are gone.
                foreach (var pair in allLinks)
                {
                    foreach (var link in pair.Value)
                        pair.Key.Links.Remove(link);
                }
            }
        }

        /// <summary>
        /// helper method to find sibling or parent.
        /// </summary>
        public static TopicNode FindSiblingOrParent(TopicNode currentNode)
        {
            var parent = currentNode.ParentTopicNode;
            if (parent == null)
                return null;

            // When the parent is collapsed its children are hidden, so the parent itself is
            // returned.
            if (!parent.View.IsExpanded)
                return parent;

            // Prefers the next sibling, then the previous one, then the parent. With siblings
            // [A,B,C]: from C, index 2 has no next sibling, so B is returned; an only child gets
            // its parent.
            int index = parent.SubTopics.IndexOf(currentNode);
            if (index + 1 < parent.SubTopics.Count)
            {
                return parent.SubTopics[index + 1];
            }
            if (index > 0)
            {
                return parent.SubTopics[index - 1];
            }
            return parent;
        }

        public static void DeleteTopicNode_CanExecute(IEnumerable<TopicNode> selection, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (selection == null)
                return;

            // Disabled for a null selection; otherwise enabled when any non-null node is
            // deletable.
            e.CanExecute = selection.Any(p => p != null && p.CanDelete());
        }

        #endregion

        #region Create Sibling

        public static IList<TopicNode> CreateSiblingNode_CmdExecuted(IEnumerable<TopicNode> selection)
        {
            var result = new List<TopicNode>();
            // Acts on the first selected node and needs a non-empty selection, because First
            // throws on an empty one.
            var node = selection.First();

            if (!PerformNaxTopicNodeNumberCheck(node))
                return new TopicNode[0];

            // A centered node gets no sibling.
            if (node.TopicNodeType == TopicNodeType.Centered)
            {
                // cannot create new node - return
                return result;
            }
            if (node.TopicNodeType == TopicNodeType.FloatingTopic)
            {
                // Every node is deselected and only the parent reselected, so the routed command,
                // executed with a null target, acts on the parent. That command creates the node,
                // so the returned list stays empty.
                selection.ToList().ForEach(nd => nd.IsSelected = false);
                node.ParentTopicNode.IsSelected = true;
                DataCommands.CreateFloatingTopic.Execute(null, null);
                return result;
            }
            if (node.TopicNodeType == TopicNodeType.Callout)
            {
                selection.ToList().ForEach(nd => nd.IsSelected = false);
                node.ParentTopicNode.IsSelected = true;
                DataCommands.CreateCallout.Execute(null, null);
                return result ;
            }
            // The root has no siblings, so the child-creation command runs instead.
            if (node.Level == 0) // root
            {
                DataCommands.CreateTopicNode.Execute(null, null);
                return result;
            }
            var parent = node.ParentTopicNode;
            if (parent == null)
                return result;

            // user holds shift and wants to create a node above the current node
            using (UndoManager.BeginGroup(parent.TopLevelParent, string.Format(Messages.Undo_CreateSiblingTopicNode, createdNodeCount)))
            {
                var newNode = new TopicNode(new Topic(Messages.New_Topic_Node));
                // Holding Shift places the new node above the current one; otherwise it goes
                // below.
                if (parent.AddTopicNodeRelativeTo(newNode, node, Keyboard.Modifiers.IsFlagSet(ModifierKeys.Shift)
                                                                  ? TopicNode.AddLocation.Above
                                                                  : TopicNode.AddLocation.Below))
                    result.Add(newNode);
            }
            return result;
        }

        public static void CreateSiblingNode_CanExecute(IEnumerable<TopicNode> selection, CanExecuteRoutedEventArgs e)
        {
            // The root case is allowed for a default-type root because
            // CreateSiblingNode_CmdExecuted redirects it to child creation.
            e.CanExecute = selection != null && !selection.Where(p => p.CanAddSibling || (p.IsDefaultTopicType && p.Level == 0)).IsEmpty();
        }

        #endregion

        #region Copy, Cut, Paste

        public static void Copy_CmdExecuted(IEnumerable<TopicNode> selection)
        {
            if (selection.IsEmpty())
                return;

            string nodesXml;
            using (var parent = UndoManager.BeginGroup(selection.First().TopLevelParent, Messages.Undo_CopyTopicNode))
            {
                // The selection is serialized to a string and placed on the clipboard under the
                // application's own data format name; a null or empty result leaves the clipboard
                // unchanged.
                nodesXml = TopicNode.Copy(selection);
                if (!string.IsNullOrEmpty(nodesXml))
                    Clipboard.SetData(DataCommands.NM5DataFormat.Name, nodesXml);
            }
        }

        public static void Copy_CanExecute(IEnumerable<TopicNode> selection, CanExecuteRoutedEventArgs e)
        {
            // Copy needs only a non-empty selection; nothing is checked about deletability.
            e.CanExecute = selection != null && !selection.IsEmpty();
        }

        /// <summary>
        /// Cut is equivalent to Copy and the removal of the original item.
        /// Nodes that cannot be deleted are skipped.
        /// </summary>
        public static void Cut_CmdExecuted(IEnumerable<TopicNode> selection)
        {
            if (selection.IsEmpty())
                return;

            // Null nodes and nodes that cannot be deleted are left out of both the clipboard copy
            // and the deletion.
            var topicNodes = new List<TopicNode>();
            foreach (var selectedNode in selection)
            {
                TopicNode node = selectedNode;
                if (node != null && node.CanDelete())
                {
                    topicNodes.Add(node);
                }
            }

            if (topicNodes.Count <= 0)
                return;

            // The clipboard is set before DeleteTopicNode_CmdExecuted runs. If that method's link
            // prompt is declined, the nodes stay in place but the clipboard still holds their
            // copy. The delete's own undo group opens inside this one.
            using (UndoManager.BeginGroup(topicNodes[0], Messages.Undo_CutTopicNode))
            {
                Clipboard.SetData(DataCommands.NM5DataFormat.Name, TopicNode.Copy(topicNodes));
                DeleteTopicNode_CmdExecuted(topicNodes);
            }
        }

        public static void Cut_CanExecute(IEnumerable<TopicNode> selection, CanExecuteRoutedEventArgs e)
        {
            // Cut is enabled exactly when delete is.
            DeleteTopicNode_CanExecute(selection, e);
        }


        /// <summary>
        /// Pastes the clipboard data
        /// </summary>
        /// <returns>Nodes added</returns>
        public static IList<TopicNode> Paste_CmdExecuted(IEnumerable<TopicNode> selection)
        {
            // The clipboard string is read once. It is null when the format is absent or the
            // stored data is not a string.
            var nm5XmlCopy = Clipboard.GetData(DataCommands.NM5DataFormat.Name) as string;
            var result = new List<TopicNode>();
            using (UndoManager.BeginGroup(selection.FirstOrDefault(), Messages.Undo_PasteTopicNode))
            {
                foreach (var node in selection)
                {
                    // A fresh TopicNodesXmlCopy is built from the same string for each target
                    // node.
                    var nodesXml = new TopicNode.TopicNodesXmlCopy(nm5XmlCopy);
                    if (SubscriptionMgr.IsLiteUser())
                    {
                        // Counts the whole map from the root plus every node in the pasted
                        // subtrees. With 20 existing nodes, pasting two top-level nodes with three
                        // descendants each gives 20 + 8 = 28 > 25, so the paste is refused.
                        var currentCount = node.Map.RootTopic.AllTopicNodesIncludingSelf.Count();
                        var toPasteCount = nodesXml.TopLevelTopicNodes.Sum(p => p.AllTopicNodesIncludingSelf.Count());
                        if (currentCount + toPasteCount > 25)
                        {
                            SubscriptionMgr.ShowTopicLimitMessage();
                            // Refusal returns an empty list even if earlier targets in the loop
                            // were already pasted into.
                            return new List<TopicNode>();
                        }
                    }
                    var nodes = node.Paste(nodesXml, -1, false);
                    if (!nodes.IsEmpty())
                        result.AddRange(nodes);
                }
            }
            return result;
        }

        public static void Paste_CanExecute(IEnumerable<TopicNode> selection, CanExecuteRoutedEventArgs e)
        {
            // Enabled only for exactly one selected node while the clipboard holds the custom
            // format, so the paste loop runs once in command use.
            e.CanExecute = selection != null && selection.Count() == 1 && Clipboard.ContainsData(DataCommands.NM5DataFormat.Name);
        }
        #endregion

        #region Move

        public static IList<TopicNode> MoveUp_CmdExecuted(IEnumerable<TopicNode> selection)
        {
            // topLevelNodes holds every selected node; nothing here removes descendants. parents
            // collects each distinct parent once.
            var topLevelNodes = new List<TopicNode>();
            var parents = new List<TopicNode>();
            var movedNodes = new List<TopicNode>();

            foreach (var node in selection)
            {
                var ancestor = node;
                topLevelNodes.Add(ancestor);
                if (ancestor.ParentTopicNode != null && !parents.Contains(ancestor.ParentTopicNode))
                {
                    parents.Add(ancestor.ParentTopicNode);
                }
            }
            if (parents.Count == 0)
                return movedNodes;

            using (UndoManager.BeginGroup(parents[0].TopLevelParent, Messages.Undo_MoveTopicNodesUp)) // sets up undo unit
            {
                foreach (var parent in parents)
                {
                    // insertIndex is the first slot a selected node may move into. A run of
                    // selected nodes already at the top stays put, and the others each move up one
                    // slot. With [A,B,C,D] and A, C selected: A sets insertIndex to 1, then C
                    // moves from 2 to 1, giving [A,C,B,D].
                    var insertIndex = 0;
                    for (var i = 0; i < parent.SubTopics.Count; ++i)
                    {
                        var node = parent.SubTopics[i];
                        if (topLevelNodes.Contains(node))
                        {
                            // A selected block moves as a unit. With [A,B,C,D] and B, C selected:
                            // B moves to 0, then C (still at 2) moves to 1, giving [B,C,A,D].
                            if (i > insertIndex)
                            {
                                parent.SubTopics.Remove(node);
                                parent.SubTopics.Insert(i - 1, node);
                                movedNodes.Add(node);
                            }
                            else
                                insertIndex = i + 1;

                            topLevelNodes.Remove(node);
                        }
                    }
                }
            }
            return movedNodes;
        }

        public static void MoveUp_CanExecute(IEnumerable<TopicNode> selection, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (selection == null)
                return;
            foreach (var node in selection)
            {
                // Enabled when any selected node with a parent is not already its parent's first
                // child.
                if (node.ParentTopicNode != null && node.ParentTopicNode.SubTopics.IndexOf(node) > 0)
                {
                    e.CanExecute = true;
                    break;
                }
            }
        }

        public static IList<TopicNode> MoveDown_CmdExecuted(IEnumerable<TopicNode> selection)
        {
            var topLevelNodes = new List<TopicNode>();
            var parents = new List<TopicNode>();
            var movedNodes = new List<TopicNode>();

            foreach (var node in selection)
            {
                var ancestor = node;
                topLevelNodes.Add(ancestor);
                if (ancestor.ParentTopicNode != null && !parents.Contains(ancestor.ParentTopicNode))
                {
                    parents.Add(ancestor.ParentTopicNode);
                }
            }
            if (parents.Count == 0)
                return movedNodes;

            using (UndoManager.BeginGroup(parents[0].TopLevelParent, Messages.Undo_MoveTopicNodesDown)) // sets up undo unit
            {
                foreach (var parent in parents)
                {
                    // Mirror of move-up, walking from the last child backwards with insertIndex as
                    // the lowest slot still free. With [A,B,C,D] and B, D selected: D sets
                    // insertIndex to 2, then B moves from 1 to 2, giving [A,C,B,D].
                    var insertIndex = parent.SubTopics.Count - 1;
                    for (int i = insertIndex; i >= 0; --i)
                    {
                        var node = parent.SubTopics[i];
                        if (topLevelNodes.Contains(node))
                        {
                            if (i < insertIndex)
                            {
                                parent.SubTopics.Remove(node);
                                parent.SubTopics.Insert(i + 1, node);
                                movedNodes.Add(node);
                            }
                            else
                                insertIndex = i - 1;

                            topLevelNodes.Remove(node);
                        }
                    }
                }
            }
            return movedNodes;
        }

        public static void MoveDown_CanExecute(IEnumerable<TopicNode> selection, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (selection == null)
                return;
            foreach (var node in selection)
            {
                // Enabled when any selected node with a parent is not already its parent's last
                // child.
                if (node.ParentTopicNode != null && node.ParentTopicNode.SubTopics.IndexOf(node) < node.ParentTopicNode.SubTopics.Count - 1)
                {
                    e.CanExecute = true;
                    break;
                }
            }
        }
        /// <summary>
        /// Chooses the branch in HandleLeftRightMove and the word formatted into its undo label.
        /// </summary>
        public enum MovingDirection
        {
            Right,
            Left

        }

        public static IList<TopicNode> MoveLeft_CmdExecuted(IEnumerable<TopicNode> selection)
        {
            return HandleLeftRightMove(selection, MovingDirection.Left);
        }

        public static void MoveLeft_CanExecute(IEnumerable<TopicNode> selection, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (selection == null)
                return;
            foreach (var node in selection)
            {
                // Moving left needs a grandparent to move into, so children of the root do not
                // qualify.
                if (node != null && node.ParentTopicNode != null && node.ParentTopicNode.ParentTopicNode != null)
                {
                    e.CanExecute = true;
                    return;
                }
            }
        }

        public static IList<TopicNode> MoveRight_CmdExecuted(IEnumerable<TopicNode> selection)
        {
            return HandleLeftRightMove(selection, MovingDirection.Right);
        }

        public static void MoveRight_CanExecute(IEnumerable<TopicNode> selection, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (selection == null)
                return;
            foreach (var node in selection)
            {
                // Moving right needs a preceding sibling to become the new parent.
                if (node != null && node.ParentTopicNode != null && node.ParentTopicNode.SubTopics.IndexOf(node) > 0)
                {
                    e.CanExecute = true;
                    return;
                }
            }
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// Helper for left/right move methods.
        /// </summary>
        private static IList<TopicNode> HandleLeftRightMove(IEnumerable<TopicNode> selection, MovingDirection direction)
        {
            // Requires at least one selected node, because topLevelNodes[0] is read to anchor the
            // undo group.
            var topLevelNodes = new List<TopicNode>();
            var movedNodes = new List<TopicNode>();

            foreach (var node in selection)
            {
                topLevelNodes.Add(node);
            }

            using (UndoManager.BeginGroup(topLevelNodes[0].TopLevelParent, string.Format(Messages.Undo_MoveTopicNodesLeftRight,
                                                                          direction == MovingDirection.Left
                                                                              ? Messages.Left
                                                                              : Messages.Right)))
            {
                foreach (var node in topLevelNodes)
                {
                    var parent = node.ParentTopicNode;
                    if (parent != null)
                    {
                        if (direction == MovingDirection.Right)
                        {
                            var index = parent.SubTopics.IndexOf(node);

                            // cannot move right if we are first within parent
                            if (index == 0)
                                continue;

                            // The node becomes the last child of its preceding sibling, which is
                            // expanded so the node stays visible. Nodes are handled in selection
                            // order. With [A,B,C] and B then C: B goes under A, then C's preceding
                            // sibling is A, so A ends with [B,C].
                            var newParent = parent.SubTopics[index - 1]; // otherwise move to sibling above
                            parent.SubTopics.Remove(node);
                            newParent.SubTopics.Add(node);
                            newParent.OutlineView.IsExpanded = true;
                        }
                        else
                        {
                            // A child of the root has no grandparent to move into and is skipped.
                            if (parent.ParentTopicNode == null)
                                continue;

                            var index = parent.ParentTopicNode.SubTopics.IndexOf(parent);
                            // The node goes right after its old parent in the grandparent, past
                            // nodes this call already moved there, so several nodes keep selection
                            // order. With G:[P,Q] and X then Y leaving P: X is inserted at 1,
                            // giving [P,X,Q]; for Y the index steps past X, so Y lands at 2,
                            // giving [P,X,Y,Q]. Later siblings stay under P.
                            while (index + 1 < parent.ParentTopicNode.SubTopics.Count && movedNodes.Contains(parent.ParentTopicNode.SubTopics[index + 1]))
                                index++;

                            parent.SubTopics.Remove(node);
                            parent.ParentTopicNode.SubTopics.Insert(index + 1, node);
                        }
                        movedNodes.Add(node);
                    }
                }
            }
            return movedNodes;
        }

        #endregion

        #region Group / Ungroup
        public static TopicNode Group(IList<TopicNode> selectedNodes)
        {
            // The root and any node whose ancestor is also selected are dropped; the remaining
            // nodes move with their subtrees.
            var topLevelNodes = GetTopLevelNodesExcludingRoot(selectedNodes.ToList());
            if (topLevelNodes.Count != 0)
            {
                // The new group node takes the place of the selected node nearest the root, under
                // that node's parent.
                var closestNode = GetNodeClosestToRoot(topLevelNodes);
                if (closestNode == null)
                    return null;

                TopicNode newNode = null;
                using (UndoManager.BeginGroup(topLevelNodes[0].TopLevelParent, Messages.Undo_GroupTopicNodes))
                {
                    var parent = closestNode.ParentTopicNode;
                    int index = parent.SubTopics.IndexOf(closestNode);
                    newNode = new TopicNode(new Topic(Messages.Title)); // new node to hold grouping
                    // A floating topic hands its floating type and manual position to the new
                    // group node and becomes an ordinary outline topic inside it.
                    if (closestNode.IsFloatingTopic)
                    {
                        newNode.TopicNodeType = TopicNodeType.FloatingTopic;
                        closestNode.TopicNodeType = TopicNodeType.Topic;
                        newNode.View.ManualLocation = closestNode.View.ManualLocation;
                        closestNode.View.TopicNodeStyle.LayoutStyle.LayoutMode = LayoutMode.Outline;
                    }
                    // Inserting at the closest node's index pushes it down by one, and the loop
                    // then pulls each top-level node from whichever parent holds it. With [A,B,C]
                    // and B, C selected, the result is [A,N] with N holding [B,C].
                    parent.SubTopics.Insert(index, newNode);
                    foreach (var node in topLevelNodes)
                    {
                        node.ParentTopicNode.SubTopics.Remove(node);
                        newNode.SubTopics.Add(node);
                    }
                    newNode.OutlineView.IsExpanded = true;
                }
                return newNode;
            }
            return null;
        }

        public static void GroupCanExecute(TopicNode[] selectedNodes, CanExecuteRoutedEventArgs e)
        {
            // Enabled when at least one selected node is neither the root nor inside another
            // selected node.
            e.CanExecute = GetTopLevelNodesExcludingRoot(selectedNodes.ToList()).Count > 0;
        }

        public static void Ungroup(TopicNode[] selectedNodes)
        {
            // We need to start at th root because we will look for topics with subtopics below the cursor.
            var rootNode = selectedNodes[0].Map.RootTopic;
            using (UndoManager.BeginGroup(rootNode, Messages.Undo_UngroupTopicNodes))
            {
                // The post-order walk is taken as an array before the tree changes. Children are
                // handled before their parents: when a node and its child are both selected, the
                // child's children are lifted first and then travel up with the parent's.
                var nodeStack = DepthFirst(rootNode).ToArray();
                foreach (var node in nodeStack)
                {
                    if (!selectedNodes.Contains(node) || node.ParentTopicNode == null || node.SubTopics.Count <= 0)
                        continue;  // Don't ungroup nodes that are not selected.
                    // Each child is inserted just after the previous one. With [X,N,Y] and N
                    // holding [a,b], the result is [X,N,a,b,Y]; N stays in the tree with no
                    // children.
                    var nodeIndex = node.ParentTopicNode.SubTopics.IndexOf(node);
                    var children = node.SubTopics.ToList();
                    foreach (var child in children)
                    {
                        node.SubTopics.Remove(child);
                        node.ParentTopicNode.SubTopics.Insert(++nodeIndex, child); // Insert where group node was.  So nodes stay in order.
                    }
                }
            }
        }

        public static void UngroupCanExecute(TopicNode[] selectedNodes, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;  // Only enable when there is something to ungroup.
            // Mirrors Ungroup's condition that a node needs a parent and at least one child.
            foreach (var node in selectedNodes)
            {
                var nd = node;

                if (nd.Level == 0) // Cannot ungroup root.
                    continue;
                if (nd.SubTopics.Count > 0)
                {
                    e.CanExecute = true;
                    return;  //If there is just one to ungroup - we're done.
                }
            }
        }

        /// <summary>
        /// Enumerates all descendants of the node, children before their parent, ending with the node itself.
        /// </summary>
        private static IEnumerable<TopicNode> DepthFirst(TopicNode subtreeRoot)
        {
            // Recursion depth equals the subtree's depth.
            foreach (var childNode in subtreeRoot.SubTopics)
            {
                foreach (var descendantNode in DepthFirst(childNode))
                    yield return descendantNode;
            }
            yield return subtreeRoot;
        }

        #endregion


        #region Indent / Outdent
        public static IList<TopicNode> GetTopLevelNodesExcludingRoot(IList<TopicNode> nodes)
        {
            // Each node is compared against every node in the list. With [P, C (a child of P), Q]
            // the result is [P,Q]; parentless nodes are dropped outright.
            var result = new List<TopicNode>();
            foreach (var node in nodes)
            {
                var nd = node;
                if (nd.ParentTopicNode == null) //Root requested to group - it is not a top level.
                    continue;
                result.Add(nd);
                // look for parents that already exist in this list
                foreach (var n in nodes)
                {
                    if (nd.IsDescendantOf(n))
                    {
                        result.Remove(nd);
                        break;
                    }
                }
            }
            return result;
        }

        public static TopicNode GetNodeClosestToRoot(IList<TopicNode> nodes)
        {
            TopicNode closest = null;
            int shortestBranch = int.MaxValue;
            // The lowest Level wins. Among nodes at that level, one in the same parent wins by
            // lower child index, and one in a different parent wins by its parent's lower index
            // under node1's grandparent. If closest's parent is not in that grandparent, IndexOf
            // gives -1 and node1 cannot win. Example: siblings B at index 1 then A at index 0
            // yields A.
            foreach (var tn in nodes)
            {
                var node1 = tn;
                if (node1.Level < shortestBranch)
                {
                    shortestBranch = node1.Level;
                    closest = node1;
                    continue;
                }
                if (node1.Level == shortestBranch && node1.ParentTopicNode == closest.ParentTopicNode &&
                    node1.ParentTopicNode.SubTopics.IndexOf(node1) < closest.ParentTopicNode.SubTopics.IndexOf(closest))
                {
                    closest = node1;
                    continue;
                }
                if (node1.Level == shortestBranch && node1.ParentTopicNode != closest.ParentTopicNode)
                {
                    // A parent with no grandparent cannot be ranked, so the current choice is
                    // kept.
                    var gParent = node1.ParentTopicNode.ParentTopicNode;
                    if (gParent == null)
                        continue;
                    if (gParent.SubTopics.IndexOf(node1.ParentTopicNode) <
                        gParent.SubTopics.IndexOf(closest.ParentTopicNode))
                    {
                        closest = node1;
                        continue;
                    }
                }
            }
            return closest;
        }

        public static List<TopicNode> ExecuteOutdentCmd(IList<TopicNode> selection)
        {
            var forMove = new List<TopicNode>();
            TopicNode topNode;
            foreach (
                var node in selection)
            {
                topNode = node;
                // Only nodes with a grandparent can move up a level; nodes inside another selected
                // node are dropped because their ancestor carries them.
                if (topNode == null || topNode.ParentTopicNode == null || topNode.ParentTopicNode.ParentTopicNode == null)
                    continue;

                forMove.Add(topNode);

                foreach (var parentNode in selection)
                {
                    if (parentNode != null && topNode.IsDescendantOf(parentNode))
                    {
                        forMove.Remove(topNode);
                        break;
                    }
                }
            }

            if (forMove.Count <= 0) return forMove;

            using (UndoManager.BeginGroup(forMove[0].TopLevelParent, Messages.Undo_OutdentTopicNode))
            {
                foreach (var node in forMove)
                {
                    var tnNode = node;

                    var tnOldParent = tnNode.ParentTopicNode;
                    var topLevelPaarent = tnOldParent.ParentTopicNode;

                    //Attach all child nodes to the node being moved.
                    var indext = tnOldParent.SubTopics.IndexOf(tnNode);

                    // Every later sibling becomes a child of the moving node, so nothing below it
                    // rises above it. With P:[a,b,c] and b outdented, c moves under b.
                    while (indext + 1 < tnOldParent.SubTopics.Count)
                    {
                        var tn = tnOldParent.SubTopics[indext + 1];
                        tnOldParent.SubTopics.Remove(tn);
                        tnNode.SubTopics.Add(tn);
                    }

                    //Move the node
                    indext = topLevelPaarent.SubTopics.IndexOf(tnOldParent);
                    tnOldParent.SubTopics.Remove(tnNode);
                    // The node is then inserted right after its old parent. Continuing the example
                    // with G:[P,Q], the result is G:[P,b,Q] with P:[a] and b:[c]. If c is also
                    // selected after b, it then leaves b and lands after b, giving [P,b,c,Q].
                    topLevelPaarent.SubTopics.Insert(indext + 1, tnNode);

                    //Expand the node that was moved.
                    tnNode.OutlineView.IsExpanded = tnNode.SubTopics.Count > 0;
                }
            }
            return forMove;
        }

        public static void CanOutdentExecute(CanExecuteRoutedEventArgs e, IList<TopicNode> selection)
        {
            e.CanExecute = false;
            if (selection.Count <= 0) return;

            foreach (
                var node in selection)
            {
                var tnSelected = node;
                // Level 0 is the root and Level 1 its children, so only deeper nodes have a
                // grandparent to outdent into.
                if (tnSelected.Level <= 1) continue;

                e.CanExecute = true;
                return;
            }
        }

        public static List<TopicNode> ExecuteIndentCmd(IList<TopicNode> selection)
        {
            var forMove = new List<TopicNode>();
            TopicNode top;
            foreach (
                var node in selection)
            {
                top = node;
                // A first child has no preceding sibling to move under; nodes inside another
                // selected node are dropped.
                if (top == null || top.ParentTopicNode == null || top.ParentTopicNode.SubTopics.IndexOf(top) <= 0)
                    continue;

                forMove.Add(top);

                foreach (var tnSelected in selection)
                {
                    if (tnSelected != null && top.IsDescendantOf(tnSelected))
                    {
                        forMove.Remove(top);
                        break;
                    }
                }
            }

            if (forMove.Count <= 0) return forMove;
            using (UndoManager.BeginGroup(forMove[0].TopLevelParent, Messages.Undo_IndentTopicNode))
            {
                foreach (var node in forMove)
                {
                    var tnNode = node;
                    var tnParentNode = tnNode.ParentTopicNode;

                    var indext = tnParentNode.SubTopics.IndexOf(tnNode);
                    // The index is read again because earlier moves in this loop can change a
                    // node's position.
                    if (indext == 0) continue;
                    var tnOldSibling = tnParentNode.SubTopics[indext - 1];
                    tnParentNode.SubTopics.Remove(tnNode);
                    tnOldSibling.OutlineView.IsExpanded = true;
                    // The result depends on selection order. With P:[a,b,c] and b then c, both end
                    // under a as [b,c]. With c then b, c goes under b first and b then goes under
                    // a, giving a:[b] with b:[c].
                    tnOldSibling.SubTopics.Add(tnNode);
                }
            }
            return forMove;
        }
        public static void CanIndentCmdExecute(CanExecuteRoutedEventArgs e, IList<TopicNode> seletion)
        {
            e.CanExecute = false;
            if (seletion.Count == 0) return;
            foreach (var node in seletion)
            {
                var tnSelected = node;
                // Enabled when any selected node has a preceding sibling.
                if (tnSelected.ParentTopicNode == null || tnSelected.ParentTopicNode.SubTopics.IndexOf(tnSelected) <= 0)
                    continue;
                e.CanExecute = true;
                break;
            }
        }
        #endregion


    }
}
