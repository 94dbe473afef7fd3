/*
 * Builds a connector path between two points as a polyline whose inner corners are cut by short
 * diagonal segments, together with one hit-test polygon per straight leg. CreateGeometry gets the
 * corner points from CreateIntermediateLinesInto, turns them into line segments through
 * GetSegmentCollection, and pairs the resulting path with the polygons. Spacing and stroke width
 * come from the parent topic node's style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MineTro;
using MineTro.Utils;
using Geometry = System.Windows.Media.Geometry;

internal class PolylineConnectorGeometry : ConnectorBase
{
    protected override KeyValuePair<Geometry, IEnumerable<Polygon>> CreateGeometry(Point startPoint, Point endPoint)
    {
        var childSpace = ParentTopicNode.View.TopicNodeStyle.LayoutStyle.ChildrenOffset * 0.5;
        var strokeThick = ParentTopicNode.View.TopicNodeStyle.LineStyle.StrokeWidth / 2;

        var intermediate = CreateIntermediateLinesInto(startPoint, endPoint, childSpace);
        var points = intermediate.ToArray();
        var figure = new PathFigure
        {
            StartPoint = points.First()
        };

        var pg = new PathGeometry
        {
            Figures =
            {
                figure
            }
        };
        figure.Segments = GetSegmentCollection(points, 5);

        var hitTestPolygons = new List<Polygon>();
        // Hit areas use the larger of half the stroke width and a quarter of the children offset,
        // so thin lines still get a usable hit area; zero-length legs are skipped because they
        // have no direction.
        var maxHitTestStrokeThick = Math.Max(strokeThick, childSpace / 2);
        for (int i = 1; i < points.Length; i++)
        {
            if(points[i - 1]==points[i]) continue;
            hitTestPolygons.Add(new Polygon(WpfGeometry.CreateLinePolygon(points[i - 1], points[i],
                maxHitTestStrokeThick)));
        }

        return new KeyValuePair<Geometry, IEnumerable<Polygon>>(pg, hitTestPolygons);
    }

    private PathSegmentCollection GetSegmentCollection(IEnumerable<Point> frame, double nonRoundThresholdLength)
    {
        var segmentCollection = new PathSegmentCollection();
        var lastPoint = frame.First();

        // Each interior corner is replaced by a line that ends rounding units before it and one
        // that starts rounding units after it. When PerferEndVector is set, the last corner is not
        // cut and the path goes straight to the second-to-last point. For (0,0),(10,0),(10,10) and
        // a threshold of 5, the first corner uses 2.5, giving (7.5,0) and then (10,2.5).
        for (int index = 1; index < frame.Count() - (PerferEndVector.HasValue ? 2 : 1); index++)
        {
            var rounding = index == 1 ? nonRoundThresholdLength * 0.5 : nonRoundThresholdLength;

            var round1Start = frame.ElementAt(index - 1).ToVector();
            var round1End = frame.ElementAt(index).ToVector();
            var round1 = (round1End - round1Start);
            // Components under 0.01 are snapped to zero so that nearly axis-aligned legs normalize
            // to exact axis directions.
            round1.X = MineTro.Utils.Geometry.IsAlmostEquals((float) round1.X, 0, 0.01f) ? 0 : round1.X;
            round1.Y = MineTro.Utils.Geometry.IsAlmostEquals((float) round1.Y, 0, 0.01f) ? 0 : round1.Y;
            round1.Normalize();
            var round1NormalEnd = (round1End - round1*rounding).ToPoint();
            // Normalizing a zero-length leg gives NaN coordinates, so the corner itself is used
            // instead.
            if (double.IsNaN(round1NormalEnd.X) || double.IsNaN(round1NormalEnd.Y))
                round1NormalEnd = round1End.ToPoint();

            var round2Start = frame.ElementAt(index).ToVector();
            var round2End = frame.ElementAt(index + 1).ToVector();
            var round2 = (round2End - round2Start);
            round2.X = MineTro.Utils.Geometry.IsAlmostEquals((float) round2.X, 0, 0.01f) ? 0 : round2.X;
            round2.Y = MineTro.Utils.Geometry.IsAlmostEquals((float) round2.Y, 0, 0.01f) ? 0 : round2.Y;
            round2.Normalize();
            var round2NormalStart = (round2Start + round2*rounding).ToPoint();
            if (double.IsNaN(round2NormalStart.X) || double.IsNaN(round2NormalStart.Y))
                round2NormalStart = round2End.ToPoint();


            if (lastPoint != round1NormalEnd)
            {
                segmentCollection.Add(new LineSegment(round1NormalEnd, true));
            }

            segmentCollection.Add(new LineSegment(round2NormalStart, true));
            lastPoint = round2NormalStart;
        }

        if (PerferEndVector != null)
        {
            segmentCollection.Add(new LineSegment(frame.Skip(frame.Count() - 2).First(), true));
        }
        segmentCollection.Add(new LineSegment(frame.Last(), true));

        return segmentCollection;
    }
}
