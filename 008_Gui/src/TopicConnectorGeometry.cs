/*
 * Builds the connector shape from a parent topic to a child, plus hit-test polygons, for the
 * line-routing base class. OnUpdateGeometryAndPolygons passes StartPoint and EndPoint to
 * BuildBezierConnector. Without a parent topic that method returns an empty result, and in
 * Document layout it hands off to UpdateStraight. Otherwise it draws a pair of cubic Béziers bent
 * along the parent's axis orientation. UpdateStraight instead draws a tapered wedge from a 20-unit
 * base at the start to a tip at the end. Both honour PerferEndVector, so the line meets the end
 * along that direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MineTro;
using MineTro.Data;
using MineTro.Gui.ViewModel;
using MineTro.Utils;
using MineTro.Wpf.FlexibleLine;

internal class TopicConnectorGeometry : LineBasedRoutingGeometry
{
    /// <summary>
    /// True only in the parent's Document layout mode, the same case that BuildBezierConnector
    /// routes to UpdateStraight.
    /// </summary>
    public override Boolean IsAlternateLayoutMode
    {
        get
        {
            return ParentTopicNode.View.TopicNodeStyle.LayoutStyle.LayoutMode == LayoutMode.Document;

        }
    }


    protected override void OnUpdateGeometryAndPolygons(out System.Windows.Media.Geometry geometry, out IEnumerable<Polygon> polygon)
    {
        var result = BuildBezierConnector(StartPoint, EndPoint);

        geometry = result.Key;
        polygon = result.Value;
    }


    protected KeyValuePair<System.Windows.Media.Geometry, IEnumerable<Polygon>> BuildBezierConnector(Point start, Point end)
    {
        if (ParentTopicNode == null)
        {
            return new KeyValuePair<System.Windows.Media.Geometry, IEnumerable<Polygon>>(new PathGeometry(), new Polygon[] { });
        }
        var mode = this.ParentTopicNode.View.TopicNodeStyle.LayoutStyle.LayoutMode;
        if (mode == LayoutMode.Document) return UpdateStraight(start, end);
        //Calculating helper points
        var dpi = 5;
        var end2Controlpoint = this.ParentTopicNode.View.TopicNodeStyle.LayoutStyle.ChildrenOffset * .3;
        var start2 = start;
        var end2 = end;
        // None and any orientation not listed are treated as Right.
        switch (ParentTopicNode.View.AxisLayoutSettings.Orientation)
            {
                case AxisLayoutSettings.LayoutOrientation.Up:
                    start2.Y = start2.Y + dpi;
                    end2.Y = end2.Y - end2Controlpoint;
                    break;
                case AxisLayoutSettings.LayoutOrientation.Down:
                    start2.Y = start2.Y - dpi;
                    end2.Y = end2.Y + end2Controlpoint;
                    break;
                case AxisLayoutSettings.LayoutOrientation.Left:
                    start2.X = start2.X - dpi;
                    end2.X = end2.X + end2Controlpoint;
                    break;
                case AxisLayoutSettings.LayoutOrientation.None:
                case AxisLayoutSettings.LayoutOrientation.Right:
                default:
                    start2.X = start2.X + dpi;
                    end2.X = end2.X - end2Controlpoint;
                    break;
            }

        var mid = start2.GetMidPoint(end2);

        //Generating the actual geometry
        var figure = new PathFigure { StartPoint = start };
        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);

        if (PerferEndVector.HasValue)
        {
            var onLine = PerferEndVector.Value;
            onLine.Normalize();
            // onLinePoint lies back from end along the preferred vector by the end-to-end2
            // distance (15 in the example above), so the curve arrives along that vector; this
            // segment's first control is a third of the way from mid to end2.
            var onLinePoint = end - onLine * (end2 - end).Length;
            figure.Segments.Add(new BezierSegment(start2, start2, mid, true));
            figure.Segments.Add(new BezierSegment(mid + (end2 - mid) / 3, onLinePoint, end, true));
            FlexibleLineHelper.CloseBezierFigure(figure);
        }
        else
        {
            // Without a preferred vector, each half doubles its control point, start2 then end2,
            // so the curve leaves and enters along the orientation axis.
            figure.Segments.Add(new BezierSegment(start2, start2, mid, true));
            figure.Segments.Add(new BezierSegment(end2, end2, end, true));
            FlexibleLineHelper.CloseBezierFigure(figure);
        }

        var polygon2 = new List<Polygon>();
        // The hit area is one polygon along the straight start-to-end chord, not along the curve.
        polygon2.Add(new Polygon(WpfGeometry.CreateLinePolygon(start, end, 1)));
        return new KeyValuePair<System.Windows.Media.Geometry, IEnumerable<Polygon>>(geometry, polygon2);
    }



    KeyValuePair<System.Windows.Media.Geometry, IEnumerable<Polygon>> UpdateStraight(Point start, Point end)
    {
        // o is the half-width of the wedge base.
        const float o = 10f;
        var tip = end;
        var end2 = start;
        var middle = start;
        var r = new Rect(start, end);
        // In every quadrant the angle comes from the bounding rect, and end2 and middle land 10
        // units on either side of start, perpendicular to the start-to-end line: for start (0,0)
        // and end (30,40), cos is 0.8 and sin is 0.6, giving end2 (-8,6) and middle (8,-6).
        if (end.X >= start.X && end.Y >= start.Y)
        {
            var angle = (float)Math.Atan(r.Width / r.Height);
            end2.X += -o * (float)Math.Cos(angle);
            end2.Y += o * (float)Math.Sin(angle);
            middle.X += o * (float)Math.Cos(angle);
            middle.Y += -o * (float)Math.Sin(angle);
        }
        else if (end.X >= start.X && end.Y < start.Y)
        {
            var angle = (float)Math.Atan(r.Width / r.Height);
            end2.X += -o * (float)Math.Cos(angle);
            end2.Y += -o * (float)Math.Sin(angle);
            middle.X += o * (float)Math.Cos(angle);
            middle.Y += o * (float)Math.Sin(angle);
        }
        else if (end.X < start.X && end.Y >= start.Y)
        {
            var angle = (float)Math.Atan(r.Width / r.Height);
            end2.X += -o * (float)Math.Cos(angle);
            end2.Y += -o * (float)Math.Sin(angle);
            middle.X += o * (float)Math.Cos(angle);
            middle.Y += o * (float)Math.Sin(angle);
        }
        else
        {
            var angle = (float)Math.Atan(r.Width / r.Height);
            end2.X += -o * (float)Math.Cos(angle);
            end2.Y += o * (float)Math.Sin(angle);
            middle.X += o * (float)Math.Cos(angle);
            middle.Y += -o * (float)Math.Sin(angle);
        }

        //Generating geometry
        var figure = new PathFigure();
        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);

        // From here end serves only as a control point: it is pushed sideways by half of
        // HorizontalBound, left for a West connection and right otherwise, so the wedge sides bow;
        // with HorizontalBound 40 the shift is 20.
        var isWest = this.EndConnectionPointId == ConnectionPoints.West;
        var sizeTweak = HorizontalBound * .5;
        end.X = end.X + (isWest ? -sizeTweak : sizeTweak);

        if (!PerferEndVector.HasValue)
        {
            // The outline runs from the tip, curves to end2, goes straight across the base to
            // middle and curves back to the tip.
            figure.StartPoint = tip;
            var seg1 = new BezierSegment(end, end, end2, true);
            figure.Segments.Add(seg1);
            figure.Segments.Add(new LineSegment(middle, true));
            var seg2 = new BezierSegment(end, end, tip, true);
            figure.Segments.Add(seg2);
        }
        else
        {
            figure.StartPoint = tip;
            var onLine = PerferEndVector.Value;
            onLine.Normalize();
            // Since end has only moved sideways, this length is that shift; onLinePoint lies that
            // far back from the tip along the preferred vector, and end is levelled with it so
            // both sides meet the tip along that vector.
            var onLinePoint = tip - onLine * (end - tip).Length;
            end.Y = onLinePoint.Y;
            var seg1 = new BezierSegment(onLinePoint, end, end2, true);
            figure.Segments.Add(seg1);
            figure.Segments.Add(new LineSegment(middle, true));
            var seg2 = new BezierSegment(end, onLinePoint, tip, true);
            figure.Segments.Add(seg2);
        }

        var polygon2 = new List<Polygon>();

        int resolution = 5;
        // Hit-testing follows the curved outline: the path is flattened with an absolute tolerance
        // of 10, and each pair of consecutive points becomes one line polygon.
        var points = geometry.GetFlattenedPathGeometry(resolution * 2, ToleranceType.Absolute).GetAllPoints().ToArray();

        for (int i = 1; i < points.Length; i++)
	    {
            polygon2.Add(new Polygon(WpfGeometry.CreateLinePolygon(points[i - 1], points[i], 1)));
        }

        return new KeyValuePair<System.Windows.Media.Geometry, IEnumerable<Polygon>>(geometry, polygon2);
    }

    double HorizontalBound
    {
        get
        {
            // The larger of ChildrenOffset and RepelDistance from the parent's layout style.
            return Math.Max(ParentTopicNode.View.TopicNodeStyle.LayoutStyle.ChildrenOffset,
                ParentTopicNode.View.TopicNodeStyle.LayoutStyle.RepelDistance);
        }
    }
}
