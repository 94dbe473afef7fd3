using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MineTro;
using MineTro.Data;
using MineTro.Data.Styles;
using MineTro.Gui.Controls.FlexibleLine;
using MineTro.Gui.ViewModel.NodeParts;
using MineTro.Utils;

/// <summary>
/// The shape of a topic drawn as a free line: it runs from the start to the end point of the topic's
/// flexible line style, through its control points. The icons stand along the line from its start,
/// the expander at its end; the text follows the line.
/// </summary>
internal class FlexibleLineShape : ShapeBase
{
    private const double LineThickness = 8;

    private const double DefaultLength = 60;

    public static readonly PartsEnum[] FlexparentParts =
    {
        PartsEnum.OutlineNumber, PartsEnum.CheckBox, PartsEnum.PriorityIcon, PartsEnum.PercentageCompleteIcon, PartsEnum.Adornments
    };

    public static readonly PartsEnum[] FlexchildParts = { PartsEnum.Expander };

    private readonly List<FlexibleLine> _lines = new List<FlexibleLine>();

    private UndoManagerGroup _changeGroup;

    public FlexibleLineShape(TopicNode node, FlowDirection flow)
        : base(node, flow, false)
    {
        FlexModel.LineChanged += OnFlexModelChanged;
    }

    public FlexibleLineStyle FlexModel
    {
        get { return Model.View.TopicNodeStyle.ShapeStyle.TopicShapeStyle.FlexibleLine; }
    }

    /// <summary>
    /// While set, changes of the line style are not turned into a new geometry.
    /// </summary>
    public bool PreventInvoke { get; set; }

    /// <summary>
    /// Whether the line is being drawn from its start point, which the user then moves.
    /// </summary>
    public bool IsDrawing { get; set; }

    public PathFigure Figure { get; private set; }

    public PathFigure FlexparentFigure
    {
        get { return Figure; }
    }

    /// <summary>
    /// The line walked from its end back to its start.
    /// </summary>
    public PathFigure FlexchildFigure { get; private set; }

    /// <summary>
    /// A line on the style's control points, kept in step with the style, for a view to show and edit.
    /// </summary>
    public FlexibleLine CreateFlexibleLine()
    {
        var line = new FlexibleLine(FlexModel.ControlPoints, FlexModel.CreateControlPoint) { UndoSource = Model.Map };
        _lines.Add(line);
        UpdateLine(line);
        return line;
    }

    public void SetStartPoint(Point point)
    {
        FlexModel.StartPoint = point;
    }

    public void SetEndPoint(Point point)
    {
        FlexModel.EndPoint = point;
    }

    public void NotifyTopicFlexibleLineChanging()
    {
        if (_changeGroup == null) {
            _changeGroup = UndoManager.BeginGroup(Model);
        }
    }

    public void NotifyTopicFlexibleLineChanged()
    {
        if (_changeGroup != null) {
            _changeGroup.Dispose();
            _changeGroup = null;
        }

        OnFlexModelChanged(this, EventArgs.Empty);
    }

    private Point StartPoint
    {
        get { return FlexModel.StartPoint; }
    }

    /// <summary>
    /// The style's end point; a line not drawn yet runs straight on, as long as its text.
    /// </summary>
    private Point EndPoint
    {
        get
        {
            if (FlexModel.EndPoint != FlexModel.StartPoint) {
                return FlexModel.EndPoint;
            }

            double length = Parts.ContainsKey(PartsEnum.Text) ? Math.Max(Parts[PartsEnum.Text].Size.Width, DefaultLength) : DefaultLength;
            return StartPoint + new Vector(FlowDirection == FlowDirection.RightToLeft ? -length : length, 0);
        }
    }

    private void OnFlexModelChanged(object sender, EventArgs e)
    {
        if (PreventInvoke || IsDisposed) {
            return;
        }

        foreach (var line in _lines) {
            UpdateLine(line);
        }

        SuspendChangeEvent();
        NotifyChangedDuringSuspend();
        ResumeChangeEvent();
    }

    private void UpdateLine(FlexibleLine line)
    {
        line.StartPoint = StartPoint;
        line.EndPoint = EndPoint;
        line.IsAutomaticLine = FlexModel.IsAutomatic;
        line.RefreshSegments();
        line.CurrentGeometry = new PathGeometry(new[] { CreateFigure() });
    }

    private PathFigure CreateFigure()
    {
        var figure = new PathFigure(StartPoint, FlexibleLine.CreateLine(StartPoint, EndPoint, FlexModel.ControlPoints), false);
        figure.Freeze();
        return figure;
    }

    internal override void CalculateGeometry()
    {
        if (IsGeometryValid) {
            return;
        }

        IsGeometryValid = true;
        Figure = CreateFigure();
        var geometry = new PathGeometry(new[] { Figure });
        Point[] points = geometry.GetFlattenedPathGeometry(1, ToleranceType.Absolute).GetAllPoints().ToArray();
        FlexchildFigure = new PathFigure(points.Last(), new[] { new PolyLineSegment(Enumerable.Reverse(points).Skip(1), true) }, false);
        FlexchildFigure.Freeze();

        var polygons = new List<Polygon>();
        for (int i = 1; i < points.Length; i++) {
            polygons.Add(new Polygon(WpfGeometry.CreateLinePolygon(points[i - 1], points[i], LineThickness)));
        }

        PlaceParts(FlexparentParts);
        PlaceParts(FlexchildParts);

        Rect bounds = geometry.Bounds;
        bounds.Inflate(LineThickness, LineThickness);
        Geometry = geometry;
        Polygons = polygons;
        HitTestPolygons = polygons;
        MainContentRect = bounds;
        VisualRect = bounds;
        HitTestRect = bounds;
        Geometry.Freeze();
    }

    /// <summary>
    /// Lays the parts one after the other along their figure: each one's X is its distance on the line.
    /// </summary>
    private void PlaceParts(IEnumerable<PartsEnum> parts)
    {
        double distance = 0;
        foreach (var part in parts.Where(p => Parts.ContainsKey(p))) {
            Parts[part].Location = new Point(distance, 0);
            distance += Parts[part].Size.Width;
        }
    }

    public override void Dispose()
    {
        FlexModel.LineChanged -= OnFlexModelChanged;
        _lines.Clear();
        base.Dispose();
    }
}
