using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MineTro;
using MineTro.Data;
using MineTro.Utils;

/// <summary>
/// The shape of a boundary topic: the convex hull, widened by the boundary margin, of the content
/// of the topic it encloses. Its coordinates are those of the enclosed topic's shape.
/// </summary>
internal class BoundaryShapeModel : ShapeBase
{
    private Polygon _boundaryPolygon = new Polygon(new Point[0]);

    public BoundaryShapeModel(TopicNode node, FlowDirection flow)
        : base(node, flow, false)
    {
    }

    public Polygon BoundaryPolygon
    {
        get { return _boundaryPolygon; }
    }

    /// <summary>
    /// Encloses the given content polygons, which stand relative to the enclosed topic's anchor.
    /// </summary>
    public void UpdateContentPolygons(IEnumerable<Polygon> contentPolygons, Vector anchorPointVector)
    {
        ShapeStyle style = Model.View.TopicNodeStyle.ShapeStyle;
        double margin = Math.Max(style.BoundaryMargin, ShapeStyle.MinimumBoundaryMargin);
        IEnumerable<Point> points = contentPolygons.SelectMany(p => p.Points).Select(p => p + anchorPointVector);
        IEnumerable<Point> hull = points.GetConvexHull().ToArray();
        _boundaryPolygon = hull.Any() ? new Polygon(WpfGeometry.InflatePolygon(hull, margin)) : new Polygon(new Point[0]);
        IsGeometryValid = false;
    }

    internal override void CalculateGeometry()
    {
        IsGeometryValid = true;
        ShapeStyle style = Model.View.TopicNodeStyle.ShapeStyle;
        Point[] points = _boundaryPolygon.Points.ToArray();
        MainContentRect = points.Length > 0 ? WpfGeometry.GetBounds(points) : Rect.Empty;
        Geometry = points.Length > 2 ? points.GetRoundedOutline(style.BoundaryCornerAmount) : (System.Windows.Media.Geometry)new PathGeometry();
        HitTestPolygons = points.Length > 2 ? new[] { _boundaryPolygon } : new Polygon[0];
        Polygons = HitTestPolygons;
        HitTestRect = MainContentRect;
        VisualRect = MainContentRect;
        Geometry.Freeze();
    }
}
