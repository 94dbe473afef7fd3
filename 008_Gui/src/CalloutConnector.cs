using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using MineTro.Utils;
using Geometry = System.Windows.Media.Geometry;

/// <summary>
/// The wedge that joins a callout to the topic it comments on: its tip at the topic, its base
/// across the callout's end connection point.
/// </summary>
internal class CalloutConnector : ConnectorBase
{
    public TopicLayoutNode CalloutNode { get; set; }

    public TopicLayoutNode ParentNode { get; set; }

    protected override KeyValuePair<Geometry, IEnumerable<Polygon>> CreateGeometry(Point startPoint, Point endPoint)
    {
        Vector along = endPoint - startPoint;
        Vector across = along.Length > 0 ? new Vector(-along.Y, along.X) / along.Length : new Vector(0, 1);
        double halfBase = CalloutNode == null ? 5 : Math.Min(CalloutNode.HitTestSize.Width, CalloutNode.HitTestSize.Height) / 6;
        Point[] wedge = { startPoint, endPoint + across * halfBase, endPoint - across * halfBase };
        var figure = new PathFigure(wedge[0], new[] { new PolyLineSegment(new[] { wedge[1], wedge[2] }, true) }, true);
        return new KeyValuePair<Geometry, IEnumerable<Polygon>>(new PathGeometry(new[] { figure }), new[] { new Polygon(wedge) });
    }
}
