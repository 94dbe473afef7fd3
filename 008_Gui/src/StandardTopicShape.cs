using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MineTro;
using MineTro.Data;
using MineTro.Utils;

/// <summary>
/// The outline a topic takes around its content for each ShapeType of its shape style. The hit-test
/// polygons are convex, as the layout's overlap tests need.
/// </summary>
internal class StandardTopicShape : TopicNodeShape
{
    private const double Margin = 4;

    public StandardTopicShape(TopicNode node, FlowDirection flow, bool isSubTopic = false)
        : base(node, flow, node.View.TopicNodeStyle.ShapeStyle.ShapeType == ShapeType.Line, isSubTopic)
    {
    }

    protected override void CalculateShapeGeometry(out System.Windows.Media.Geometry geometry, out IEnumerable<Polygon> polygons)
    {
        ShapeStyle style = Model.View.TopicNodeStyle.ShapeStyle;
        Rect r = MainContentRect;
        r.Inflate(Margin, Margin);
        double corner = Math.Min(Math.Max(style.CornerAmount, ShapeStyle.MinimumCornerAmount), Math.Min(r.Width, r.Height) / 2);
        double middle = r.Top + r.Height / 2;
        Point[] box = { r.TopLeft, r.TopRight, r.BottomRight, r.BottomLeft };
        Point[] outline = box;

        switch (style.ShapeType)
        {
            case ShapeType.RoundedRectangle:
                geometry = box.GetRoundedOutline(corner);
                polygons = new[] { new Polygon(box) };
                return;
            case ShapeType.ChamferedRectangle:
                outline = new[]
                {
                    new Point(r.Left + corner, r.Top), new Point(r.Right - corner, r.Top), new Point(r.Right, r.Top + corner), new Point(r.Right, r.Bottom - corner),
                    new Point(r.Right - corner, r.Bottom), new Point(r.Left + corner, r.Bottom), new Point(r.Left, r.Bottom - corner), new Point(r.Left, r.Top + corner)
                };
                break;
            case ShapeType.AngledRectangle:
                outline = new[]
                {
                    new Point(r.Left, r.Top), new Point(r.Right, r.Top), new Point(r.Right + corner, middle),
                    new Point(r.Right, r.Bottom), new Point(r.Left, r.Bottom), new Point(r.Left - corner, middle)
                };
                break;
            case ShapeType.ParallelogramLeft:
                outline = new[] { new Point(r.Left - corner, r.Top), new Point(r.Right, r.Top), new Point(r.Right + corner, r.Bottom), new Point(r.Left, r.Bottom) };
                break;
            case ShapeType.ParallelogramRight:
                outline = new[] { new Point(r.Left, r.Top), new Point(r.Right + corner, r.Top), new Point(r.Right, r.Bottom), new Point(r.Left - corner, r.Bottom) };
                break;
            case ShapeType.ArrowRight:
                outline = new[] { r.TopLeft, r.TopRight, new Point(r.Right + r.Height / 2, middle), r.BottomRight, r.BottomLeft };
                break;
            case ShapeType.ArrowLeft:
                outline = new[] { r.TopLeft, r.TopRight, r.BottomRight, r.BottomLeft, new Point(r.Left - r.Height / 2, middle) };
                break;
            case ShapeType.Oval:
            case ShapeType.Cloud:
                var ellipse = new EllipseGeometry(new Point(r.Left + r.Width / 2, middle), r.Width / Math.Sqrt(2), r.Height / Math.Sqrt(2));
                geometry = ellipse;
                polygons = new[] { new Polygon(ellipse.GetFlattenedPathGeometry(1, ToleranceType.Absolute).GetAllPoints()) };
                return;
            case ShapeType.Line:
                geometry = new LineGeometry(r.BottomLeft, r.BottomRight);
                polygons = new[] { new Polygon(box) };
                return;
        }

        var figure = new PathFigure(outline[0], new[] { new PolyLineSegment(outline.Skip(1), true) }, true);
        geometry = new PathGeometry(new[] { figure });
        polygons = new[] { new Polygon(outline) };
    }
}
