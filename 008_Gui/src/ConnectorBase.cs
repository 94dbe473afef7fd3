using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MineTro;
using MineTro.Data;
using MineTro.Gui.ViewModel;
using MineTro.Gui.ViewModel.Connectors;
using MineTro.Utils;
using Geometry = System.Windows.Media.Geometry;

/// <summary>
/// The line from a parent topic to one of its children. This base draws the curved (radial) style;
/// the other styles override CreateGeometry. Geometry and hit-test polygons are built on demand and
/// dropped whenever an end point or the end vector changes.
/// </summary>
internal class ConnectorBase : IConnectorModel
{
    private Point _startPoint;
    private Point _endPoint;
    private Vector? _perferEndVector;
    private KeyValuePair<Geometry, IEnumerable<Polygon>>? _built;

    public TopicNode TopicNode { get; set; }

    public TopicNode Topic
    {
        get { return TopicNode; }
    }

    public TopicNode ParentTopicNode { get; set; }

    public ConnectionPoints EndConnectionPointId { get; set; }

    public Point StartPoint
    {
        get { return _startPoint; }
        set { _startPoint = value; _built = null; }
    }

    public Point EndPoint
    {
        get { return _endPoint; }
        set { _endPoint = value; _built = null; }
    }

    public Vector? PerferEndVector
    {
        get { return _perferEndVector; }
        set { _perferEndVector = value; _built = null; }
    }

    public Geometry Geometry
    {
        get { return Build().Key; }
    }

    public IEnumerable<Polygon> GetPolygons()
    {
        return Build().Value;
    }

    private KeyValuePair<Geometry, IEnumerable<Polygon>> Build()
    {
        if (_built == null)
        {
            // Layout runs off the UI thread; the frozen geometry can be drawn on the UI thread.
            _built = CreateGeometry(StartPoint, EndPoint);
            if (_built.Value.Key.CanFreeze)
            {
                _built.Value.Key.Freeze();
            }
        }
        return _built.Value;
    }

    /// <summary>
    /// True when the end leaves the start vertically (the child is attached at its north or south).
    /// </summary>
    protected bool IsVertical
    {
        get { return EndConnectionPointId == ConnectionPoints.North || EndConnectionPointId == ConnectionPoints.South; }
    }

    protected virtual KeyValuePair<Geometry, IEnumerable<Polygon>> CreateGeometry(Point startPoint, Point endPoint)
    {
        Vector along = endPoint - startPoint;
        Vector endVector = PerferEndVector ?? (IsVertical ? new Vector(0, along.Y) : new Vector(along.X, 0));
        if (endVector.Length > 0)
        {
            endVector.Normalize();
        }
        Point control = endPoint - endVector * (along.Length / 2);
        var figure = new PathFigure { StartPoint = startPoint };
        figure.Segments.Add(new QuadraticBezierSegment(control, endPoint, true));
        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);
        return new KeyValuePair<Geometry, IEnumerable<Polygon>>(geometry, CreateHitTestPolygons(geometry));
    }

    protected IEnumerable<Polygon> CreateHitTestPolygons(PathGeometry geometry)
    {
        double strokeThick = ParentTopicNode == null ? 1 : ParentTopicNode.View.TopicNodeStyle.LineStyle.StrokeWidth / 2;
        Point[] points = geometry.GetFlattenedPathGeometry(5, ToleranceType.Absolute).GetAllPoints().ToArray();
        var polygons = new List<Polygon>();
        for (int i = 1; i < points.Length; i++)
        {
            if (points[i - 1] != points[i])
            {
                polygons.Add(new Polygon(WpfGeometry.CreateLinePolygon(points[i - 1], points[i], strokeThick)));
            }
        }
        return polygons;
    }

    /// <summary>
    /// The corner points of an orthogonal route: out of the start by childSpace, across to the end's
    /// level, then into the end. With an end vector the last leg comes in along it.
    /// </summary>
    protected IEnumerable<Point> CreateIntermediateLinesInto(Point startPoint, Point endPoint, double childSpace)
    {
        yield return startPoint;
        if (IsVertical)
        {
            double y = startPoint.Y + (endPoint.Y >= startPoint.Y ? childSpace : -childSpace);
            yield return new Point(startPoint.X, y);
            yield return new Point(endPoint.X, y);
        }
        else
        {
            double x = startPoint.X + (endPoint.X >= startPoint.X ? childSpace : -childSpace);
            yield return new Point(x, startPoint.Y);
            yield return new Point(x, endPoint.Y);
        }
        if (PerferEndVector.HasValue)
        {
            Vector endVector = PerferEndVector.Value;
            endVector.Normalize();
            yield return endPoint - endVector * childSpace;
        }
        yield return endPoint;
    }
}
