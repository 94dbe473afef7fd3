/*
 * Recomputes child order and angles for a set of layout nodes and their ancestors, and re-applies
 * the default layout type up a node's parent chain. ProcessTopics gathers the given nodes plus all
 * their ancestors and invalidates each one. It then walks the tree below the root of the first
 * node in that set, refreshing and marking prepared only the nodes in the set, and checks
 * OperationContext for cancellation on each node. AdjustDefaultTopicLayout climbs from a node's
 * parent and restores the earlier child offsets wherever the update changed no location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineTro;
using MineTro.Data;
using MineTro.Utils;

static class TopicLayoutUtilities
{
    internal static void ProcessTopics(IEnumerable<TopicLayoutNode> topics)
    {
        var childList = GetAllChildren(topics);

        foreach (var child in childList)
            child.Invalidate();

        UpdateOrderForList(childList);
    }

    private static IEnumerable<TopicLayoutNode> GetAllChildren(IEnumerable<TopicLayoutNode> topics)
    {
        var resultHashSet = new HashSet<TopicLayoutNode>();

        foreach (var link in topics)
        {
            resultHashSet.Add(link);
            // Ancestors join the set so their child order is refreshed too; the HashSet keeps an
            // ancestor shared by several topics from being added twice.
            link.VisitUpward(node => resultHashSet.Add(node));
        }

        return resultHashSet;
    }

    private static void UpdateOrderForList(IEnumerable<TopicLayoutNode> allTopics)
    {
        if (allTopics.IsEmpty())
            return;

        // Only nodes that VisitDescendants reaches from this one root are refreshed.
        allTopics.FirstOrDefault().GetRootNode().VisitDescendants(child =>
            {
                if (allTopics.Contains(child))
                {
                    // The return only leaves the callback for this node, so the walk still visits
                    // the rest; checking again before MarkPrepared keeps a node cancelled
                    // mid-refresh from being marked prepared.
                    if (OperationContext.IsCancelled)
                        return;
                    RefreshTopicOrderAndAngles(child);

                    if (OperationContext.IsCancelled)
                        return;
                    child.MarkPrepared();
                }
            });
    }

    private static void RefreshTopicOrderAndAngles(TopicLayoutNode link)
    {
        var factory = GetLayoutEngine(link.Topic);
        factory.PrepareChildrenForUpdateOrderOfType(link);
    }

    public static void AdjustDefaultTopicLayout(TopicLayoutNode link)
    {
        if (!link.Topic.IsDefaultTopicType)
            return;

        // The node must have a parent, since its parent is used at once without a null check.
        var parentLink = link.Parent;
        UpdateChildrenLayoutType(parentLink, link);

        var childLink = parentLink;
        while ((parentLink = parentLink.Parent) != null)
        {
            // Climbing stops at the first ancestor-chain node whose topic is not of the default
            // type.
            if (!childLink.Topic.IsDefaultTopicType)
                return;

            // Child locations and offsets are snapshotted before the update so they can be
            // compared and restored.
            var positions = parentLink.Children.Select(c => c.Location).ToArray();
            var hasBeenMoved = childLink.HasBeenMoved;
            var currentOffsets = parentLink.Children.Select(c => c.Offset).ToArray();

            UpdateChildrenLayoutType(parentLink, childLink);

            var newLocations = parentLink.Children.Select(c => c.Location).ToArray();

            // If the child was not moved and no sibling location changed (for example, all still
            // at (10,20) and (10,60)), the old offsets are put back and HasBeenMoved is cleared.
            if (!hasBeenMoved && newLocations.ContentEquals(positions))
            {
                childLink.HasBeenMoved = false;
                parentLink.Children.ForEach((c, i) => c.Offset = currentOffsets[i]);
            }

            childLink = parentLink;
        }
    }

    private static void UpdateChildrenLayoutType(TopicLayoutNode parent, TopicLayoutNode child)
    {
        var factory = GetLayoutEngine(parent.Topic) as DefaultLayoutEngine;

        if (factory != null)
        {
            factory.UpdateChildrenLayoutType(parent, child);
            return;
        }

        throw new NotSupportedException(ResourceStrings.GetDecodedString(26334));
    }

    private static LayoutEngine GetLayoutEngine(TopicNode tn)
    {
        return new DefaultLayoutEngine();
    }
}
