using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using MineTro.Utils;
using Geometry = System.Windows.Media.Geometry;

/// <summary>
/// A connector whose geometry is routed along its line: subclasses fill in the geometry and the
/// outline polygons through UpdateGeometry or OnUpdateGeometryAndPolygons.
/// </summary>
internal abstract class LineBasedRoutingGeometry : ConnectorBase
{
    public virtual bool IsAlternateLayoutMode
    {
        get { return false; }
    }

    protected sealed override KeyValuePair<Geometry, IEnumerable<Polygon>> CreateGeometry(Point startPoint, Point endPoint)
    {
        Geometry geometry;
        IEnumerable<Polygon> polygons;
        OnUpdateGeometryAndPolygons(out geometry, out polygons);
        return new KeyValuePair<Geometry, IEnumerable<Polygon>>(geometry, polygons);
    }

    protected virtual void OnUpdateGeometryAndPolygons(out Geometry geometry, out IEnumerable<Polygon> polygons)
    {
        UpdateGeometry(out geometry, out polygons);
    }

    protected virtual void UpdateGeometry(out Geometry lineGeometry, out IEnumerable<Polygon> lineOutlines)
    {
        lineGeometry = new LineGeometry(StartPoint, EndPoint);
        lineOutlines = CreateHitTestPolygons(lineGeometry.GetFlattenedPathGeometry());
    }
}
