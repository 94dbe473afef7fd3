/*
 * Serves as both drag-source and drop-target advisor for a multi-select outline tree of TopicNode
 * items. As a source, it serialises the selected nodes into a DataObject under the NM5 data
 * format. As a target, IsValidDataObject reads the routed event name and the name of the element
 * under the mouse. From these it picks a target node and an insertion index (_previewIndex), hands
 * data, effect and target to TopicNodeDragAndDropHelper, and starts a timer that shows preview
 * nodes and expands nodes. OnDropCompleted inserts the real nodes where the preview sits.
 * _ClearPreview resets the shared state on finish, cancel and drop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using MineTro;
using MineTro.Data;
using MineTro.Gui;
using MineTro.Utils;
using MineTro.Wpf.Animation;
using MineTro.Wpf.Controls;
using OutlineView = MineTro.Gui.OutlineView;

class TopicNodeDragAdvisor : MineTro.Wpf.DragAndDrop.IDragSourceAdvisor, MineTro.Wpf.DragAndDrop.IDropTargetAdvisor
{
    /// <summary>
    /// Holds the state shared between calls: target node, data, effect, preview nodes and visual
    /// feedback.
    /// </summary>
    private TopicNodeDragAndDropHelper _dragHelper;
    private DispatcherTimer _expandTimer;
    private UIElement _sourceUI;
    private UIElement _targetUI;
    /// <summary>
    /// -1 means no insertion index has been chosen; the timer only shows previews when it is not
    /// -1.
    /// </summary>
    private int _previewIndex = -1;

    public TopicNodeDragAdvisor()
    {
        _dragHelper = new TopicNodeDragAndDropHelper();
        
        _expandTimer = new DispatcherTimer();
        _expandTimer.Interval = TimeSpan.FromMilliseconds(250);
        _expandTimer.Tick += new EventHandler(ExpandTimer_Tick);
    }

    #region IDragSourceAdvisor Members

    public bool IsDraggable(UIElement uiE)
    {
        // Only elements that map to a TopicNode can start a drag.
        return OutlineView.TargetNodeFromUI(uiE) != null;
    }

    public UIElement SourceUI
    {
        get { return _sourceUI; }
        set { _sourceUI = value; }
    }

    public DragDropEffects SupportedEffects
    {
        get { return DragDropEffects.Copy | DragDropEffects.Move; }
    }

    public DataObject GetDataObject(UIElement uiE)
    {
        var targetNode = OutlineView.TargetNodeFromUI(uiE);
        var treeView = SourceUI as TreeViewMultiSelect;
        DataObject dataObject = null;

        // Dragging an unselected node replaces the selection with that node alone. Dragging a
        // selected node drags the whole selection.
        if (!treeView.SelectedItems.Contains(targetNode))
        {
            treeView.ClearSelectedItems();
            targetNode.IsSelected = true;
        }

        if (treeView != null && treeView.SelectedItems.Count > 0)
        {
            var selectedNodes = new List<TopicNode>();
            foreach (TopicNode selectedNode in treeView.SelectedItems)
                selectedNodes.Add(selectedNode);

            // Undo registrations are switched off around the copy, keyed on the first selected
            // node.
            using (UndoManager.DisableRegistrations(selectedNodes.First()))
            {
                var selectedDataString = TopicNode.Copy(selectedNodes);
                // OnDropCompleted reads this string back under the same format name.
                dataObject = new DataObject(MineTro.Controller.DataCommands.NM5DataFormat.Name, selectedDataString);
            }
        }

        return dataObject;
    }

    public void FinishDrag(UIElement dragged, DragDropEffects finalEffect)
    {
        // Any finished drag, whatever its effect, removes the preview state.
        _ClearPreview();
    }

    #endregion

    #region IDropTargetAdvisor Members

    public UIElement GetTopContainer()
    {
        return SourceUI;
    }

    public UIElement GetDraggableElementAtMousePosition()
    {
        // Not implemented
        return null;
    }

    public Point GetDropLocation(UIElement target, Point suggestedPoint, DragEventArgs e)
    {
        return suggestedPoint;
    }

    public UIElement TargetUI
    {
        get { return _targetUI; }
        set { _targetUI = value; }
    }

    private void ExpandTimer_Tick(object sender, EventArgs e)
    {
        // The timer fires once per Start, because it stops itself on the first tick.
        _expandTimer.Stop();

        int previewNodesCount = _dragHelper.PreviewNodes.Count;

        // With previews and a chosen index, the tick shows them at _previewIndex and expands the
        // target and every preview node that has sub-topics. It then fades the visual feedback to
        // opacity 0 over 500 ms.
        if (previewNodesCount > 0 && _previewIndex != -1)
        {
            _dragHelper.ShowPreviewNodes(_previewIndex);

            _dragHelper.TargetNode.OutlineView.IsExpanded = true;

            foreach (var rootTreeNode in _dragHelper.PreviewNodes)
            {
                foreach (var subTreeNode in rootTreeNode.AllTopicNodesIncludingSelf)
                {
                    if (subTreeNode.SubTopics.Count > 0)
                    {
                        subTreeNode.OutlineView.IsExpanded = true;
                    }
                }
            }

            var da = new PennerDoubleAnimation
            {
                Equation = Equations.ExpoEaseOut,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(500))
            };

            _dragHelper.VisualFeedback.BeginAnimation(UIElement.OpacityProperty, da);

            return;
        }

        // Without previews, the tick only expands a hovered target that has sub-topics.
        if (_dragHelper.TargetNode is { SubTopics.Count: > 0 })
            _dragHelper.TargetNode.OutlineView.IsExpanded = true;
    }

    #endregion

    #region IDropTargetAdvisor Members

    private void _ClearPreview()
    {
        _expandTimer.Stop();

        if (_dragHelper.TargetNode != null)
        {
            // The target is collapsed only if it has no sub-topics.
            if (_dragHelper.TargetNode.SubTopics.Count == 0)
                _dragHelper.TargetNode.OutlineView.IsExpanded = false;

            _dragHelper.TargetNode.OutlineView.IsDropParent = false;

            // Passing null removes the fade animation, so opacity returns to its base value.
            if (_dragHelper.VisualFeedback != null)
                _dragHelper.VisualFeedback.BeginAnimation(UIElement.OpacityProperty, null);

            _dragHelper.ClearPreviewNodes();
            _previewIndex = -1;
        }
    }

    public bool IsValidDataObject(DragEventArgs e, out UIElement target)
    {
        target = e.OriginalSource as UIElement;

        TreeViewItem tvItem = OutlineView.FindTreeViewItem(target);
        // Scrolls the item under the mouse into view while dragging.
        OutlineView.BringContentIntoView(tvItem, true);

        string targetName = (target as FrameworkElement)?.Name;
        string eventName = e.RoutedEvent.Name;

        if (eventName == ResourceStrings.GetDecodedString(27126))
        {
            _ClearPreview();

            return true;
        }

        // Hovering one of the four named parts of a collapsed node that has sub-topics arms the
        // timer to expand it; this never accepts the drop.
        if (eventName == ResourceStrings.GetDecodedString(27111))
        {
            if (targetName.IsEqualToAny(ResourceStrings.GetDecodedString(26628), ResourceStrings.GetDecodedString(26637),
                    ResourceStrings.GetDecodedString(26680), ResourceStrings.GetDecodedString(26664)))
            {
                var node = OutlineView.TargetNodeFromUI(target);

                if (node is { SubTopics.Count: > 0 } && !node.OutlineView.IsExpanded)
                {
                    _dragHelper.TargetNode = node;
                    _expandTimer.Start();
                }

                return false;
            }

            // If the effect is unchanged since the last preview, the preview is moved when over
            // the element checked here. Elsewhere the drag stays valid as long as visual feedback
            // exists.
            if (_dragHelper.Effect == e.Effects)
            {
                if (targetName == ResourceStrings.GetDecodedString(26712))
                    return _PerformTreeViewMove(e);

                return _dragHelper.VisualFeedback != null;
            }
        }
        else if (eventName != ResourceStrings.GetDecodedString(26647))
        {
            return _dragHelper.VisualFeedback != null;
        }

        // Remove all preview decorations
        _ClearPreview();

        // A drop needs a node under the mouse, a named element and some effect.
        var dropTarget = OutlineView.TargetNodeFromUI(target);

        if (dropTarget == null || string.IsNullOrEmpty(targetName) || e.Effects == DragDropEffects.None)
            return false;

        bool insertAfterTarget;

        // Each recognised element name chooses either insertion after the target or as the
        // target's first child. Other names reject the drop.
        if (targetName == ResourceStrings.GetDecodedString(26712))
        {
            // On a collapsed last child, the mouse's horizontal position decides the level
            // instead.
            if (!dropTarget.OutlineView.IsChildVisible && dropTarget.OutlineView.IsLastChild)
                return _PerformOverlappingControlPreview(e);

            insertAfterTarget = true;
        }
        else if (targetName == ResourceStrings.GetDecodedString(26692))
        {
            insertAfterTarget = true;

            var parentNode = dropTarget.Parent as TopicNode;
            // On a collapsed last child whose grandparent is a TopicNode, the nodes go into the
            // grandparent just after the parent. For example, a parent at index 2 gives
            // _previewIndex 3.
            if (!dropTarget.OutlineView.IsChildVisible && dropTarget.OutlineView.IsLastChild && parentNode?.Parent is TopicNode)
            {
                dropTarget = parentNode.Parent as TopicNode;
                _previewIndex = dropTarget.SubTopics.IndexOf(parentNode) + 1;
                insertAfterTarget = false;
            }
        }
        else if (targetName == ResourceStrings.GetDecodedString(31325))
        {
            insertAfterTarget = true;
        }
        else if (targetName == ResourceStrings.GetDecodedString(31305))
        {
            _previewIndex = 0;
            insertAfterTarget = false;
        }
        else
        {
            return false;
        }

        if (insertAfterTarget)
        {
            // After the target: if its children are visible, or it is top-level, the nodes become
            // its first children. Otherwise they go into its parent one slot after it, so a target
            // at index 1 gives index 2.
            if (dropTarget.OutlineView.IsChildVisible || dropTarget.ParentTopicNode == null)
            {
                _previewIndex = 0;
            }
            else
            {
                _previewIndex = (dropTarget.Parent as TopicNode).SubTopics.IndexOf(dropTarget) + 1;
                dropTarget = dropTarget.Parent as TopicNode;
            }
        }

        _dragHelper.DataObject = e.Data;
        _dragHelper.Effect = e.Effects;
        _dragHelper.TargetNode = dropTarget;

        // The drop is accepted only if the helper has preview nodes after these assignments; the
        // timer then shows them.
        if (_dragHelper.PreviewNodes.Count > 0)
        {
            _expandTimer.Start();
            return true;
        }

        return false;
    }

    private bool _PerformOverlappingControlPreview(DragEventArgs e)
    {
        var sourceNode = OutlineView.TargetNodeFromUI(e.OriginalSource as UIElement);
        if (sourceNode == null)
            return false;

        Point mousePosition = e.GetPosition(e.OriginalSource as UIElement);
        // The horizontal position becomes an indent level by truncation. X = 45 with an indent
        // size of 20 gives level 2.
        int indent = (int)(mousePosition.X / OutlineView.IndentSize);

        var targetNode = _CheckInsertLocation(new List<TopicNode> { sourceNode }, indent, out var index);

        _dragHelper.DataObject = e.Data;
        _dragHelper.Effect = e.Effects;
        _dragHelper.TargetNode = targetNode;

        if (_dragHelper.PreviewNodes.Count > 0)
        {
            // An index of 0 or less means appending after the target's existing sub-topics.
            _previewIndex = index > 0 ? index : targetNode.SubTopics.Count;
            _expandTimer.Start();
        }

        return _dragHelper.PreviewNodes.Count > 0;
    }

    /// <summary>
    /// Remove nodes to be dragged from original position, insert them back with new index.
    /// </summary>
    private bool _PerformTreeViewMove(DragEventArgs e)
    {
        // Repositions existing preview nodes as the mouse moves sideways. It returns true whenever
        // previews exist, even if nothing moved.
        int previewNodesCount = _dragHelper.PreviewNodes.Count;

        if (previewNodesCount == 0)
            return false;

        Point mousePosition = e.GetPosition(e.OriginalSource as UIElement);
        int indent = (int)(mousePosition.X / OutlineView.IndentSize);

        var oldParentNode = _dragHelper.TargetNode;

        var targetNode = _CheckInsertLocation(_dragHelper.PreviewNodes, indent, out var index);

        // Move selected nodes to new preview location
        if (oldParentNode != targetNode)
        {
            foreach (var node in _dragHelper.PreviewNodes)
            {
                oldParentNode.SubTopics.Remove(node);
                // index++ keeps the dragged nodes in their original order, one after another.
                targetNode.SubTopics.Insert(index++, node);
            }

            // The drop-parent highlight moves from the old parent to the new one.
            oldParentNode.OutlineView.IsDropParent = false;

            targetNode.OutlineView.IsDropParent = true;
            _dragHelper.TargetNode = targetNode;
        }

        return true;
    }

    /// <summary>
    /// Chooses a parent and index from the first node's parent and the mouse indent. If the indent
    /// is at or left of the first node's level and the last node is a last child, the nodes move
    /// out one level. For example, at level 3 and indent 2, a parent P at index 4 in G gives G with
    /// index 5. An indent of at most level + 1 keeps the current parent with index 0. A deeper
    /// indent nests the nodes at the end of the previous sibling's sub-topics.
    /// </summary>
    private TopicNode _CheckInsertLocation(IList<TopicNode> dataObject, int indent, out int insertIndex)
    {
        var selectedSourceNode = dataObject[0].Parent as TopicNode;
        insertIndex = 0;

        // Nodes without a TopicNode parent keep the helper's current target.
        if (selectedSourceNode == null)
            return _dragHelper.TargetNode;

        var targetNode = selectedSourceNode;

        if (dataObject[0].Level >= indent && dataObject[dataObject.Count - 1].OutlineView.IsLastChild)
        {
            if (targetNode.Parent is TopicNode)
            {
                selectedSourceNode = targetNode;
                targetNode = targetNode.Parent as TopicNode;
            }

            insertIndex = targetNode.SubTopics.IndexOf(selectedSourceNode) + 1;

            return targetNode;
        }

        if (indent <= dataObject[0].Level + 1)
            return targetNode;

        insertIndex = targetNode.SubTopics.IndexOf(dataObject[0]);

        if (insertIndex > 0)
            targetNode = targetNode.SubTopics[insertIndex - 1];

        insertIndex = targetNode.SubTopics.Count;

        return targetNode;
    }

    /// <summary>
    /// Returns the index of the first sub-topic marked as previewing, or 0 if there is none.
    /// </summary>
    private static int _RootNodesWherePreviewing(TopicNode target)
    {
        int insertIndex = 0;
        foreach (var subTopicNode in target.SubTopics)
        {
            if (subTopicNode.OutlineView.IsPreviewing)
            {
                insertIndex = target.SubTopics.IndexOf(subTopicNode);
                break;
            }
        }

        return insertIndex;
    }

    public void OnDropCompleted(UIElement target, DragEventArgs e, Point dropPoint)
    {
        var targetNode = _dragHelper.TargetNode;

        // If we don't know where we are dropping, bail out
        if (targetNode == null)
        {
            e.Effects = DragDropEffects.None;
            return;
        }

        // With no previews there is no insertion point, so the drop is refused.
        if (_dragHelper.PreviewNodes.IsEmpty())
        {
            e.Effects = DragDropEffects.None;
            return;
        }

        var insertTarget = _dragHelper.TargetNode;

        // Figure out where to insert the children (root nodes preview) in the target
        int insertIndex = _RootNodesWherePreviewing(insertTarget);

        // Remove preview decorations
        _ClearPreview();

        // Rebuilds the nodes from the string stored by GetDataObject.
        var xmlCopy = new TopicNode.TopicNodesXmlCopy(e.Data.GetData(MineTro.Controller.DataCommands.NM5DataFormat.Name) as string);

        // Do the drop and return the new nodes
        var newNodes = _dragHelper.Drop(insertTarget, insertIndex, e.Effects, xmlCopy);

        if (newNodes.IsEmpty())
        {
            return;
        }

        // Get rid of selection on the source (if moved)
        if (e.Effects == DragDropEffects.Move)
        {
            (TargetUI as TreeViewMultiSelect).ClearSelectedItems();
        }

        // Expand topics and select if required
        foreach (var newNode in newNodes)
        {
            foreach (var node in newNode.AllTopicNodesIncludingSelf)
                node.OutlineView.IsExpanded = node.SubTopics.Count > 0;

            if (e.Effects == DragDropEffects.Move)
            {
                newNode.IsSelected = true;
            }
        }

        insertTarget.View.IsExpanded = true;
    }

    #endregion

    #region IDropTargetAdvisor Members

    public UIElement GetVisualFeedback(IDataObject obj)
    {
        return _dragHelper.VisualFeedback;
    }

    /// <summary>
    /// The visual feedback is not shifted by the mouse offset.
    /// </summary>
    public bool ApplyMouseOffset => false;

    public Adorner GetTargetAdorner(UIElement target, IDataObject obj)
    {
        return null;
    }

    #endregion

    #region IDropTargetAdvisor Members

    public void OnDropCancelled()
    {
        // A cancelled drop removes previews the same way a finished drag does.
        _ClearPreview();
    }
    #endregion
}
