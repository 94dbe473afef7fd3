using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MineTro;
using MineTro.Data;
using MineTro.Gui.ViewModel;
using MineTro.Utils;

/// <summary>
/// The tree layout: the default-type children of a node stand in a row beside it, on the side its
/// axis layout settings name (the second layout group on the other side), at the node's child
/// spacing, and are stacked along the row by a PolygonArranger so that their content does not
/// overlap. The node's content polygons then take in those of its children, so that the next level
/// up keeps whole branches apart; a boundary child finally wraps them.
/// </summary>
internal class DefaultLayoutEngine : LayoutEngine
{
    private const string WindingOrderKey = "WindingOrder";
    private const string OwnerKey = "Owner";

    public static void SetWindingOrder(Polygon polygon, bool clockwise)
    {
        polygon.SetValue(WindingOrderKey, clockwise);
    }

    public static void SetOwner(Polygon polygon, TopicLayoutNode owner)
    {
        polygon.SetValue(OwnerKey, owner);
    }

    public override void PrepareChildrenForUpdateOrderOfType(TopicLayoutNode node)
    {
        node.RebuildContentPolygons();

        TopicLayoutNode[] defaultChildren = node.DefaultTypeChildren.ToArray();
        Arrange(node, defaultChildren.Where(c => !c.Topic.View.IsInSecondLayoutGroup).ToArray(), node.Topic.View.AxisLayoutSettings.Orientation);
        Arrange(node, defaultChildren.Where(c => c.Topic.View.IsInSecondLayoutGroup).ToArray(), node.Topic.View.LeftSideAxisLayoutSettings.Orientation);

        foreach (TopicLayoutNode child in node.Children)
        {
            child.UpdateConnector();
        }

        foreach (TopicLayoutNode child in defaultChildren)
        {
            Vector offset = child.Location.ToVector() - node.AnchorPointVector;
            node.ContentPolygons.AddRange(child.ContentPolygons.Select(p => p.GetTranslatedPolygon(offset, false)).ToArray());
        }

        foreach (TopicLayoutNode boundary in node.Children.Where(c => c.Topic.IsBoundary))
        {
            boundary.ApplyBoundaryShape();
        }
    }

    /// <summary>
    /// Arranges the children again after one of them was moved by hand.
    /// </summary>
    public void UpdateChildrenLayoutType(TopicLayoutNode parent, TopicLayoutNode child)
    {
        PrepareChildrenForUpdateOrderOfType(parent);
    }

    private static void Arrange(TopicLayoutNode node, TopicLayoutNode[] children, AxisLayoutSettings.LayoutOrientation orientation)
    {
        if (children.Length == 0)
        {
            return;
        }

        bool vertical = orientation == AxisLayoutSettings.LayoutOrientation.Up || orientation == AxisLayoutSettings.LayoutOrientation.Down;
        Vector anchor = node.AnchorPointVector;
        Point origin = node.ViewModel.TopicShapeModel.GetConnectionPointForChildrenOrigin(ShapeBase.GetConnectionIDFromLayoutOrientation(orientation));
        double parentExtent = Math.Abs(vertical ? origin.Y - anchor.Y : origin.X - anchor.X);
        double spacing = node.ChildSpacing;

        var arranger = new PolygonArranger
        {
            Rotation = vertical ? 90 : 0,
            IsInverted = orientation == AxisLayoutSettings.LayoutOrientation.Right || orientation == AxisLayoutSettings.LayoutOrientation.Up,
            SpreadEvenly = true,
            Padding = node.Topic.View.TopicNodeStyle.LayoutStyle.RepelDistance,
            Offsets = new ItemOffsetProvider(item => parentExtent + spacing + GetNearExtent((TopicLayoutNode)item, orientation)),
        };

        foreach (TopicLayoutNode child in children)
        {
            child.Location -= anchor;
        }
        arranger.ArrangeItems(children, new Polygon[0], 0);
        foreach (TopicLayoutNode child in children)
        {
            child.Location += anchor;
        }
    }

    /// <summary>
    /// The distance from a child's anchor to its edge that faces the parent.
    /// </summary>
    private static double GetNearExtent(TopicLayoutNode child, AxisLayoutSettings.LayoutOrientation orientation)
    {
        Rect rect = child.HitTestRect;
        Vector anchor = child.AnchorPointVector;
        switch (orientation)
        {
            case AxisLayoutSettings.LayoutOrientation.Left:
                return rect.Right - anchor.X;
            case AxisLayoutSettings.LayoutOrientation.Up:
                return rect.Bottom - anchor.Y;
            case AxisLayoutSettings.LayoutOrientation.Down:
                return anchor.Y - rect.Top;
            default:
                return anchor.X - rect.Left;
        }
    }
}
