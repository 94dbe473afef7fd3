using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MineTro.Utils;
using Geometry = System.Windows.Media.Geometry;

/// <summary>
/// The orthogonal connector: straight legs with right-angled corners.
/// </summary>
internal class ElbowConnector : ConnectorBase
{
    protected override KeyValuePair<Geometry, IEnumerable<Polygon>> CreateGeometry(Point startPoint, Point endPoint)
    {
        double childSpace = ParentTopicNode == null ? 0 : ParentTopicNode.View.TopicNodeStyle.LayoutStyle.ChildrenOffset * 0.5;
        Point[] points = CreateIntermediateLinesInto(startPoint, endPoint, childSpace).ToArray();
        var figure = new PathFigure { StartPoint = points[0] };
        figure.Segments.Add(new PolyLineSegment(points.Skip(1), true));
        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);
        return new KeyValuePair<Geometry, IEnumerable<Polygon>>(geometry, CreateHitTestPolygons(geometry));
    }
}
