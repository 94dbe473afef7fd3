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

    public Geometry GetGeometry()
    {
        return Geometry;
    }

    /// <summary>
    /// The round foot of the wedge, joined with the callout's outline.
    /// </summary>
    public Geometry GetEllipseForCombine()
    {
        double radius = CalloutNode == null ? 5 : Math.Min(CalloutNode.HitTestSize.Width, CalloutNode.HitTestSize.Height) / 6;
        return new EllipseGeometry(EndPoint, radius, radius);
    }

    /// <summary>
    /// The dot that marks the wedge's tip at the topic.
    /// </summary>
    public Geometry EndDecoration()
    {
        return new EllipseGeometry(StartPoint, 3, 3);
    }

    /// <summary>
    /// The line between two shapes along the line of their centres, from where it leaves the one
    /// to where it enters the other.
    /// </summary>
    public static (LineGeometry Line, Geometry Geometry) CalculateRoute(Polygon shape, Polygon otherShape, Point otherCenter, Point center)
    {
        Point start = Leave(shape, center, otherCenter);
        Point end = Leave(otherShape, otherCenter, start);
        var line = new LineGeometry(start, end);
        return (line, line);
    }

    private static Point Leave(Polygon shape, Point inside, Point outside)
    {
        if (!shape.Contains(inside) || shape.Contains(outside)) {
            return inside;
        }

        for (int i = 0; i < 20; i++) {
            Point middle = inside + (outside - inside) / 2;
            if (shape.Contains(middle)) {
                inside = middle;
            } else {
                outside = middle;
            }
        }

        return outside;
    }
}
