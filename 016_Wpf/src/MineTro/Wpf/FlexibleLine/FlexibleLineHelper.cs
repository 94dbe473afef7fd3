/*
 * Static helpers for editable lines built from a start point and a list of cubic BezierSegments,
 * where each segment's Point3 is an anchor and the previous anchor (or the start point) begins it.
 * The insert and recalculate methods change segments in the list in place. They set control points
 * through GetMiddleControlPoints, GetFirstControlPoint and GetLastControlPoint so that the two
 * controls around each interior anchor share one tangent. Freehand input is thinned by
 * SmoothFreeDrawnLine. Other methods flatten figures into polylines and then measure them, find
 * the nearest segment or point by sampling, trim margins, build offset curves and boxes, and map
 * lines into and out of a unit-length frame. The class has no fields, so the methods share no
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MineTro.Utils;

namespace MineTro.Wpf.FlexibleLine
{
    public class FlexibleLineHelper
    {
        /// <summary>
        /// Control arms are this fraction of the chord to the neighbouring anchor. For example, a
        /// 100-unit chord gives a 30-unit arm.
        /// </summary>
        private const double MAX_CONTROL_POINT_DISTANCE = 0.3;
        /// <summary>
        /// Distance limit used when thinning freehand points, both in ShortenLine and in the
        /// two-point case of SmoothFreeDrawnLine.
        /// </summary>
        private const double AUTO_ADAPT_DISTANCE = 100;
        /// <summary>
        /// ShortenClosePoints keeps a point only when the real next point misses the straight-ahead
        /// extrapolation by more than this multiple of the step length. A ratio of 1 means a change
        /// of direction greater than 60 degrees.
        /// </summary>
        private const double MIN_NEW_POINT_RATIO = 1;

        #region Init
        /// <summary>
        /// Inserts a degenerate segment (all three points equal to point) at index, then recomputes
        /// the controls around it. Returns the new segment. index may equal lines.Count, which
        /// appends the segment.
        /// </summary>
        public static BezierSegment InsertPointToLine(List<BezierSegment> lines, int index, Point point, Point startPoint)
        {
            // Indexes outside 0..Count insert nothing and throw a plain Exception.
            if (index >= 0 && index <= lines.Count)
            {
                //first point of the line
                if (lines.Count == 0)
                {
                    // A lone segment has no neighbours to take a tangent from, so its controls
                    // stay on its anchor.
                    BezierSegment bezierSegment = new BezierSegment(point, point, point, true);
                    lines.Insert(0, bezierSegment);
                    return bezierSegment;
                }
                BezierSegment bezierSegment2 = new BezierSegment(point, point, point, true);
                lines.Insert(index, bezierSegment2);
                if (index > 0)
                {
                    // The previous segment's anchor now has a new next neighbour, so its tangent
                    // is recomputed. That call also rewrites the new segment's Point1.
                    RecalculateControlPointForOneSegment(lines, index - 1, startPoint);
                    if (index - 1 == 0)
                    {
                        // When the previous segment is the first one, its Point1 is recomputed
                        // from startPoint toward its new Point2.
                        BezierSegment bezierSegment3 = lines[0];
                        bezierSegment3.Point1 = GetFirstControlPoint(startPoint, bezierSegment3.Point2, bezierSegment3.Point3);
                    }
                }
                // Sets the new segment's own Point2 and the following segment's Point1. When the
                // new segment is last, it sets only its Point2 from the previous anchor.
                RecalculateControlPointForOneSegment(lines, index, startPoint);
                return bezierSegment2;
            }
            throw new Exception("No new Point was inserted");
        }

        /// <summary>
        /// Recomputes the segment at changedIndex and its neighbours. changedIndex must be a valid
        /// index, because the first call is not bounds-checked and List throws
        /// ArgumentOutOfRangeException otherwise.
        /// </summary>
        public static void RecalculateLineSegment(List<BezierSegment> lines, int changedIndex, Point startPoint)
        {
            RecalculateControlPointForOneSegment(lines, changedIndex, startPoint);
            // Visits changedIndex-2 through changedIndex+1, skipping indexes outside the list. For
            // example, changedIndex 3 revisits 1, 2, 3 and 4.
            for (int i = changedIndex - 2; i < changedIndex + 2; i++)
            {
                if (i >= 0 && i < lines.Count)
                {
                    RecalculateControlPointForOneSegment(lines, i, startPoint);
                }
            }
        }

        /// <summary>
        /// Recomputes every segment from first to last. Each call also overwrites the next
        /// segment's Point1, so later segments see the updated neighbours.
        /// </summary>
        public static void RecalculateLine(List<BezierSegment> lines, Point startPoint)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                RecalculateControlPointForOneSegment(lines, i, startPoint);
            }
        }

        /// <summary>
        /// Only re-aims the first segment's Point1 from startPoint toward its Point2. An empty list
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static void RecalculateBezierLineFirstPoint(List<BezierSegment> lines, Point startPoint)
        {
            var bezierSegment = lines[0];
            bezierSegment.Point1 = GetFirstControlPoint(startPoint, bezierSegment.Point2, bezierSegment.Point3);
        }

        /// <summary>
        /// Re-aims only the last segment's Point2. Last() throws InvalidOperationException on an
        /// empty list.
        /// </summary>
        public static void RecalculateBezierLineLastPoint(List<BezierSegment> lines)
        {
            var lastSegment = lines.Last();
            if (lines.Count == 1)
            {
                // With a single segment, there is no previous anchor to size an arm from, so the
                // control sits on the anchor.
                lastSegment.Point2 = lastSegment.Point3;
            }
            else
            {
                // The arm points from the last anchor toward the segment's Point1, with a length
                // of 30% of the chord from the previous anchor.
                lastSegment.Point2 = GetLastControlPoint(lastSegment.Point3, lastSegment.Point1, lines[lines.Count - 2].Point3);
            }
        }

        /// <summary>
        /// Computes the controls around the anchor lines[index].Point3 from its previous anchor p
        /// (startPoint for index 0) and its next anchor n. It writes this segment's Point2 and the
        /// next segment's Point1, and for index 0 it also writes Point1.
        /// </summary>
        public static void RecalculateControlPointForOneSegment(List<BezierSegment> lines, int index, Point startPoint)
        {
            Point? p;
            if (index > 0)
                p = lines[index - 1].Point3;
            else
                p = startPoint;

            Point? n;
            if (index < lines.Count - 1)
                n = lines[index + 1].Point3;
            else
                n = null;

            var changedSegment = lines[index];

            // A single segment collapses both controls onto its anchor, so it draws as a straight
            // line from startPoint.
            if (lines.Count == 1)
            {
                changedSegment.Point1 = changedSegment.Point2 = changedSegment.Point3;
                return;
            }

            // The last segment has no next anchor. Count is above 1 here, so lines[index - 1]
            // exists.
            if (n == null)
            {
                changedSegment.Point2 = GetLastControlPoint(changedSegment.Point3, changedSegment.Point1, lines[index - 1].Point3);
                return;
            }

            Point dcpo, fcpn;
            // dcpo is the incoming control of this anchor and fcpn is the outgoing control. Both
            // lie on one line through the anchor, which keeps the curve smooth there.
            GetMiddleControlPoints(p.Value, n.Value, changedSegment.Point3, out dcpo, out fcpn);

            changedSegment.Point2 = dcpo;
            // The outgoing control belongs to the next segment, because a BezierSegment's Point1
            // sits at the segment's start.
            lines[index + 1].Point1 = fcpn;

            // The first segment's start (startPoint) has no tangent of its own, so its Point1 is
            // aimed from startPoint toward the new dcpo.
            if (index == 0)
            {
                changedSegment.Point1 = GetFirstControlPoint(startPoint, dcpo, changedSegment.Point3);
            }
        }

        /// <summary>
        /// Returns a point on the ray from startPoint toward lastPoint, at 0.3 times the distance
        /// from control to startPoint. For example, anchor (100,0), Point1 (50,0) and previous
        /// anchor (0,0) give angle 0 and arm 30, so the result is (70,0).
        /// </summary>
        private static Point GetLastControlPoint(Point startPoint, Point lastPoint, Point control)
        {
            // acos(|dx|/length) is the angle to the horizontal, from 0 to pi/2. The sign tests
            // below restore the quadrant. If the points coincide, the result is 0/0 and the
            // coordinates become NaN.
            var angle = Math.Acos(Math.Abs(startPoint.X - lastPoint.X) / GetLengthBetween(startPoint, lastPoint));
            var lenght = GetLengthBetween(control, startPoint) * MAX_CONTROL_POINT_DISTANCE;
            return new Point(
                startPoint.X + (lastPoint.X > startPoint.X ? 1 : -1) * Math.Cos(angle) * lenght,
                startPoint.Y + (lastPoint.Y > startPoint.Y ? 1 : -1) * Math.Sin(angle) * lenght);
        }


        /// <summary>
        /// Same construction as GetLastControlPoint, from startPoint toward firstPoint, with the
        /// arm sized by the distance from startPoint to control.
        /// </summary>
        private static Point GetFirstControlPoint(Point startPoint, Point firstPoint, Point control)
        {
            var angle = Math.Acos(Math.Abs(startPoint.X - firstPoint.X) / GetLengthBetween(startPoint, firstPoint));
            double lenght;
            // A NaN angle happens when firstPoint equals startPoint. Angle 0 with equal X values
            // then places the control horizontally to the left of startPoint.
            if (double.IsNaN(angle))
            {
                angle = 0;
                lenght = GetLengthBetween(startPoint, control) * MAX_CONTROL_POINT_DISTANCE;
            }
            else
            {
                lenght = GetLengthBetween(startPoint, control) * MAX_CONTROL_POINT_DISTANCE;
            }
            return new Point(
                startPoint.X + (firstPoint.X > startPoint.X ? 1 : -1) * Math.Cos(angle) * lenght,
                startPoint.Y + (firstPoint.Y > startPoint.Y ? 1 : -1) * Math.Sin(angle) * lenght);
        }

        /// <summary>
        /// fromPoint and toPoint are the neighbouring anchors and controlPoint is the anchor.
        /// lastControlPoint gets an arm of 0.3 times the distance to fromPoint, and newControlPoint
        /// gets an arm of 0.3 times the distance to toPoint.
        /// </summary>
        private static void GetMiddleControlPoints(Point fromPoint, Point toPoint, Point controlPoint, out Point lastControlPoint, out Point newControlPoint)
        {
            var maxDistance = GetLengthBetween(fromPoint, controlPoint);
            var minDistance = GetLengthBetween(controlPoint, toPoint);

            // Two points 30 units beyond the anchor, one continuing from each neighbour. The line
            // between them is parallel to the sum of the unit directions of the incoming and
            // outgoing chords, which bisects the turn.
            var previousPointOfControl = GetPointInExtendLine(fromPoint, controlPoint, 30);
            var nextPointOfControl = GetPointInExtendLine(toPoint, controlPoint, 30);
            // NaN arises when the two helper points coincide, which happens when both neighbours
            // lie in the same direction from the anchor.
            var angle = Math.Acos(Math.Abs(previousPointOfControl.X - nextPointOfControl.X) / GetLengthBetween(previousPointOfControl, nextPointOfControl));

            if (double.IsNaN(angle))
            {
                angle = 0;
            }

            // For a straight line (0,0), (100,0), (200,0), the helper points are (130,0) and
            // (70,0), so this control is (70,0) and the outgoing control is (130,0).
            lastControlPoint = new Point
            {
                X = controlPoint.X + (nextPointOfControl.X > previousPointOfControl.X ? 1 : -1) * Math.Cos(angle) * maxDistance * MAX_CONTROL_POINT_DISTANCE,
                Y = controlPoint.Y + (nextPointOfControl.Y > previousPointOfControl.Y ? 1 : -1) * Math.Sin(angle) * maxDistance * MAX_CONTROL_POINT_DISTANCE
            };

            newControlPoint = new Point
            {
                X = controlPoint.X + (previousPointOfControl.X > nextPointOfControl.X ? 1 : -1) * Math.Cos(angle) * minDistance * MAX_CONTROL_POINT_DISTANCE,
                Y = controlPoint.Y + (previousPointOfControl.Y > nextPointOfControl.Y ? 1 : -1) * Math.Sin(angle) * minDistance * MAX_CONTROL_POINT_DISTANCE
            };
        }

        /// <summary>
        /// Returns the point at the given distance beyond b on the ray from a through b. If a
        /// equals b, the angle is NaN and so is the result.
        /// </summary>
        public static Point GetPointInExtendLine(Point a, Point b, double distance)
        {
            var lenght = GetLengthBetween(a, b);
            var angle = Math.Acos(Math.Abs(a.X - b.X) / lenght);
            return new Point(
                b.X + (a.X > b.X ? -1 : 1) * Math.Cos(angle) * distance,
                b.Y + (a.Y > b.Y ? -1 : 1) * Math.Sin(angle) * distance);
        }

        public static double GetLengthBetween(Point a, Point b)
        {
            return (a - b).Length;
        }

        /// <summary>
        /// Thins a freehand stroke. ShortenLine first keeps roughly one point per 100 units, then
        /// ShortenClosePoints drops points where the direction barely changes. The last input point
        /// is always the last output point.
        /// </summary>
        public static Point[] SmoothFreeDrawnLine(Point[] points)
        {
            if (points.Length < 2)
            {
                return points;
            }
            // Two points closer than 100 units reduce to just the end point. Farther points are
            // returned unchanged.
            if (points.Length == 2)
            {
                Vector vector = points[0] - points[1];
                double length = vector.Length;
                if (length > AUTO_ADAPT_DISTANCE)
                {
                    return points;
                }
                return new Point[]
                {
                    points[1]
                };
            }
            // Kept aside because ShortenClosePoints never returns the final point, and ShortenLine
            // may leave it out.
            Point p = points[points.Length - 1];
            points = ShortenLine(points);
            List<Point> list = new List<Point>(ShortenClosePoints(points));
            // For example, (0,0), (50,0), (90,0), (150,0) becomes [(0,0),(90,0)] after shortening,
            // and this adds (150,0).
            if (list.Count == 0 || list[list.Count - 1] != p)
            {
                list.Add(p);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Keeps the first point and each interior point where the stroke turns sharply. The final
        /// point is not copied. Inputs of two or fewer points come back unchanged.
        /// </summary>
        private static Point[] ShortenClosePoints(Point[] points)
        {
            if (points.Length <= 2)
            {
                return points;
            }
            List<Point> list = new List<Point>();
            list.Add(points[0]);
            int i = 1;
            // Compares each interior point with the last kept point, not with its raw predecessor,
            // so gentle turns that add up over several points are still caught.
            while (i < points.Length - 1)
            {
                double lengthBetween = GetLengthBetween(points[i], points[i + 1]);
                // Predicts where the next point would be if the stroke continued straight through
                // points[i] for the same step length.
                Point pointInExtendLine = GetPointInExtendLine(list[list.Count - 1], points[i], lengthBetween);
                // A miss larger than the step length means a turn of more than 60 degrees, since
                // 2·sin(θ/2) > 1. A zero step, or coincident points, produce NaN, and NaN
                // comparisons are false, so such points are dropped.
                if (GetLengthBetween(points[i + 1], pointInExtendLine) / lengthBetween > MIN_NEW_POINT_RATIO)
                {
                    list.Add(points[i]);
                }
                i++;
            }
            return list.ToArray();
        }

        /// <summary>
        /// Greedy pass: from anchor i, it tracks the farthest point within 100 units. When a point
        /// beyond 100 appears, that farthest candidate becomes the next anchor.
        /// </summary>
        private static Point[] ShortenLine(Point[] points)
        {
            List<Point> list = new List<Point>();
            list.Add(points[0]);
            int i = 0;
            int j = 1;
            int index = -1;
            double farthestLength = 0.0;
            while (j < points.Length)
            {
                double lengthBetween = GetLengthBetween(points[i], points[j]);
                // farthestLength and index belong to the current anchor and are reset whenever a
                // new anchor is chosen.
                if (lengthBetween > AUTO_ADAPT_DISTANCE)
                {
                    // Restarts scanning just after the chosen candidate, so points between it and
                    // j are checked again from the new anchor.
                    if (index >= 0)
                    {
                        list.Add(points[index]);
                        i = index;
                        j = index + 1;
                        index = -1;
                        farthestLength = 0.0;
                        continue;
                    }
                    // With no candidate in range, the far point itself becomes the new anchor.
                    list.Add(points[j]);
                    i = j;
                    j++;
                    continue;
                }
                // Using >= lets a later point at the same distance replace an earlier one.
                if (lengthBetween >= farthestLength)
                {
                    index = j;
                    farthestLength = lengthBetween;
                }
                j++;
            }
            // When the last tracked candidate is the final point, it is left out here.
            // SmoothFreeDrawnLine appends it afterwards.
            if (index != points.Length - 1)
            {
                list.Add(points[points.Length - 1]);
            }
            return list.ToArray();
        }
        #endregion

        /// <summary>
        /// Creates a TransformGroup to to get curves to the same start/endpoints
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        public static TransformGroup CreateTransformForStore(Point startPoint, Point endPoint)
        {
            TransformGroup group = new TransformGroup();
            // Children apply in order: move start to the origin, rotate the segment onto the +X
            // axis, then scale. For example, start (10,10) and end (10,20) map to (0,0) and (1,0).
            group.Children.Add(new TranslateTransform(-startPoint.X, -startPoint.Y));
            var angle2 = Calculate2DSegmentAngle(startPoint, endPoint);
            group.Children.Add(new RotateTransform(-angle2 * 180 / Math.PI));
            // A start equal to the end gives a division by zero and an infinite scale.
            var scale = 1 / GetLengthBetween(startPoint, endPoint); //scaling, so the line is always 1 long
            group.Children.Add(new ScaleTransform(scale, scale));
            return group;
        }

        private static double Calculate2DSegmentAngle(Point startPoint, Point endPoint)
        {
            // atan of the slope covers only -pi/2..pi/2. Adding pi for leftward segments gives the
            // full direction. A vertical segment divides by zero and atan yields ±pi/2.
            var angle2 = Math.Atan((endPoint.Y - startPoint.Y) / (endPoint.X - startPoint.X));
            if (endPoint.X < startPoint.X)
                angle2 += Math.PI;
            return angle2;
        }


        /// <summary>
        /// Creates a TransformGroup to to get line to the same start/endpoints as specified
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        public static TransformGroup CreateTransformForDisplay(Point startPoint, Point endPoint)
        {
            // Inverse of CreateTransformForStore. It scales, rotates, then translates, so (0,0)
            // maps to startPoint and (1,0) maps to endPoint.
            TransformGroup group = new TransformGroup();
            var length = GetLengthBetween(startPoint, endPoint);
            group.Children.Add(new ScaleTransform(length, length));

            double angle = Calculate2DSegmentAngle(startPoint, endPoint);
            group.Children.Add(new RotateTransform(angle * 180 / Math.PI));

            group.Children.Add(new TranslateTransform(startPoint.X, startPoint.Y));
            return group;
        }

        /// <summary>
        /// Lists a figure's vertices: the start point, then the points of each LineSegment and
        /// PolyLineSegment in order. Other segment types are skipped without error.
        /// </summary>
        public static IEnumerable<Point> GetPointsOfFlattenedFigure(PathFigure figure)
        {
            yield return figure.StartPoint;
            foreach (var segment in figure.Segments)
            {
                if (segment is LineSegment)
                {
                    yield return (segment as LineSegment).Point;
                }
                else if (segment is PolyLineSegment)
                {
                    var points = (segment as PolyLineSegment).Points;
                    foreach (var point in points)
                        yield return point;
                }
            }
        }

        /// <summary>
        /// Sums straight-line distances between consecutive vertices. A null figure gives 0.
        /// </summary>
        public static double GetPathFigureLength(PathFigure pathFigure)
        {
            if (pathFigure == null)
                return 0;

            PathFigure flattenedFigure;
            // Figures that already contain only lines are measured as they are, which avoids a
            // second flattening.
            if (IsFlattenedPathFigure(pathFigure))
            {
                flattenedFigure = pathFigure;
            }
            else
            {
                flattenedFigure = pathFigure.GetFlattenedPathFigure();
            }
            double length = 0.0;
            Point point = flattenedFigure.StartPoint;
            foreach (var current in flattenedFigure.Segments)
            {
                if (current is LineSegment)
                {
                    Point nextPoint = (current as LineSegment).Point;
                    length += (nextPoint - point).Length;
                    point = nextPoint;
                }
                else if (current is PolyLineSegment)
                {
                    var points = (current as PolyLineSegment).Points;
                    foreach (var current2 in points)
                    {
                        length += (current2 - point).Length;
                        point = current2;
                    }
                }
            }
            return length;
        }
        /// <summary>
        /// An empty segment collection also counts as flattened.
        /// </summary>
        private static bool IsFlattenedPathFigure(PathFigure a)
        {
            bool result = true;
            foreach (var current in a.Segments)
            {
                if (!(current is PolyLineSegment) && !(current is LineSegment))
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Samples each segment every 3 length units and returns the index of the segment nearest
        /// to point, or -1 for an empty list. point is replaced by the nearest sample.
        /// </summary>
        public static int FindClosestSegmentIndex(Point startPoint, IList<BezierSegment> lineSegments, ref Point point)
        {
            double resultDistance = double.MaxValue;
            int result = -1;
            Point resultPoint = point;
            for (int i = 0; i < lineSegments.Count; i++)
            {
                var lineSegment1 = lineSegments[i];
                // Each segment is measured as a separate figure that starts at the previous
                // segment's end.
                var path = new PathFigure(startPoint, new[] { (PathSegment)lineSegment1 }, false);
                var geometry = new PathGeometry(new[] { path });
                var length = GetPathFigureLength(path);
                // u is an integer, so the end of a segment is sampled only when its length is a
                // multiple of 3.
                for (int u = 0; u <= length; u += 3)
                {
                    Point pointOnPath;
                    Point tangent;
                    geometry.GetPointAtFractionLength((u) / length, out pointOnPath, out tangent);
                    double distance = Math.Abs((point - pointOnPath).Length);
                    // A sample within 1 unit ends the search at once, so an earlier segment wins
                    // over a closer later one.
                    if (distance <= 1)
                    {
                        point = pointOnPath;
                        return i;
                    }
                    if (distance < resultDistance)
                    {
                        result = i;
                        resultPoint = pointOnPath;
                        resultDistance = distance;
                    }
                }
                // Carries the end of this segment forward as the start of the next one.
                startPoint = lineSegment1.Point3;
            }
            point = resultPoint;
            return result;
        }

        /// <summary>
        /// Two-pass search along the first figure: coarse samples every 10 units, then 1-unit steps
        /// within ±10 of the best coarse sample. passedPecentage is set to the fraction of the
        /// sample being tested.
        /// </summary>
        public static Point FindClosestPointInLine(Point point, PathGeometry geometry, out double passedPecentage)
        {
            double pathFigureLength = GetPathFigureLength(geometry.Figures[0]);
            double step = 10.0;
            double position = step;
            double rangeStart = 0.0;
            double rangeEnd = pathFigureLength;
            double resultDistance = double.MaxValue;
            passedPecentage = 0.0;
            // Coarse sampling starts at 10, not 0. For a length of 95, it samples 10, 20, …, 90
            // and then the clamped 95. A path shorter than 10 skips this loop, and the fine pass
            // scans the whole length.
            while (position <= pathFigureLength)
            {
                passedPecentage = position / pathFigureLength;
                Point pointOnPath;
                Point tangent;
                geometry.GetPointAtFractionLength(position / pathFigureLength, out pointOnPath, out tangent);
                double distance = Math.Abs((point - pointOnPath).Length);
                if (distance < 1)
                {
                    return pointOnPath;
                }
                // For example, a best coarse hit at 40 narrows the fine range to 30..50.
                if (distance < resultDistance)
                {
                    resultDistance = distance;
                    rangeStart = position - step;
                    rangeEnd = Math.Min(position + step, pathFigureLength);
                }
                if (distance <= 1)
                {
                    return pointOnPath;
                }
                // The position is clamped to the length, so the end point is sampled once and then
                // the loop stops.
                if (position == pathFigureLength)
                {
                    break;
                }
                position = Math.Min(step + position, pathFigureLength);
            }
            // The fine pass starts its own minimum, so only fine samples can become the result.
            resultDistance = double.MaxValue;
            double finePosition = rangeStart;
            Point resultPoint = point;
            while (finePosition <= rangeEnd)
            {
                passedPecentage = finePosition / pathFigureLength;
                Point pointOnPath;
                Point tangent;
                geometry.GetPointAtFractionLength(passedPecentage, out pointOnPath, out tangent);
                double distance = Math.Abs((point - pointOnPath).Length);
                if (distance < 1)
                {
                    return pointOnPath;
                }
                if (resultDistance > distance)
                {
                    resultDistance = distance;
                    resultPoint = pointOnPath;
                }
                finePosition += 1.0;
            }
            return resultPoint;
        }



        /// <summary>
        /// Splits the curve at the sampled point nearest pointToBeInsert by inserting a segment
        /// that ends there, placed before the found segment. Returns the insertion index.
        /// </summary>
        public static int InsertNewSegmentWhileKeepingTheLineForm(List<BezierSegment> lineSegments, Point startPoint, Point pointToBeInsert, bool isFromStart)
        {
            Point point;
            Point tangent;
            // The second overload, which also returns the curve's tangent at the sample.
            int index = FindClosestSegmentIndex(lineSegments, startPoint, pointToBeInsert, isFromStart, out point, out tangent);

            // The new segment starts where the found segment used to start, while the found
            // segment keeps its controls and end point.
            Point previousPoint = index > 0 ? lineSegments[index - 1].Point3 : startPoint;
            BezierSegment previousSegment = index == 0 ? null : lineSegments[index - 1];

            BezierSegment bezierSegment = new BezierSegment();
            bezierSegment.Point3 = point;
            // Direction of the tangent. Adding pi below points the arms back toward the previous
            // anchor.
            var angle2 = Math.Atan2(tangent.Y, tangent.X);
            var distance = (previousPoint - point).Length;
            // The incoming arm lies one third of the chord back from the new anchor, along the
            // tangent.
            bezierSegment.Point2 = PolarToCartesian(bezierSegment.Point3, Math.PI + angle2, distance / 3);

            // The first segment gets Point1 two thirds of the way back along the same ray.
            // Otherwise Point1 continues the previous segment's Point2→Point3 line, which keeps
            // the previous anchor smooth.
            if (previousSegment == null)
                bezierSegment.Point1 = PolarToCartesian(bezierSegment.Point3, Math.PI + angle2, distance / 3 * 2);
            else
                bezierSegment.Point1 = GetPointInExtendLine(previousSegment.Point2, previousSegment.Point3, (previousSegment.Point3 - point).Length / 3);

            lineSegments.Insert(index, bezierSegment);
            return index;
        }

        private static Point PolarToCartesian(Point middle, double angle, double radius)
        {
            return new Point(middle.X+Math.Cos(angle) * radius, middle.Y+Math.Sin(angle) * radius);
        }


        /// <summary>
        /// Finds the segment index which is closest to the  given point, on its way.
        /// Useful to find a segment, when drawn from start instead only at the end
        /// </summary>
        /// <param name="isFromStart">searches from the start when true, otherwise from the end</param>
        public static int FindClosestSegmentIndex(List<BezierSegment> lineSegments, Point startPoint, Point point, bool isFromStart,
                                            out Point resultPoint, out Point tangent)
        {
            // If nothing is sampled, the result is index 0 with resultPoint equal to the query
            // point, and tangent is also set to the query point.
            double resultDistance = double.MaxValue;
            int result = 0;
            resultPoint = point;
            tangent = point;

            for (int i = 0; i < lineSegments.Count; i++)
            {
                // Maps the loop counter to indexes going forward, or backward from the last
                // segment.
                int index = isFromStart ? i : lineSegments.Count - 1 - i;
                var previousPoint = index == 0 ? startPoint : lineSegments[index - 1].Point3;
                var bezierSegment1 = lineSegments[index];
                var path = new PathFigure(previousPoint, new[] { (PathSegment)bezierSegment1 }, false);
                var geometry = new PathGeometry(new[] { path });
                double length = GetPathFigureLength(path);
                // A zero-length segment would give a fraction of 0/0, so it is skipped.
                if (length == 0)
                    continue;
                // Backward search samples from the segment end toward its start in steps of 3, and
                // forward search from 0 upward. Which endpoint gets sampled depends on the length
                // modulo 3.
                double k = isFromStart ? 0 : length;
                for (; k <= length && k >= 0; k += isFromStart ? 3 : -3)
                {
                    Point pointOnPath;
                    Point tangent3;
                    geometry.GetPointAtFractionLength(k / length, out pointOnPath, out tangent3);
                    double distance = Math.Abs((point - pointOnPath).Length);
                    // A sample within 1.5 units returns immediately, so the search direction
                    // decides which segment wins when several pass near the point.
                    if (distance <= 1.5)
                    {
                        resultPoint = pointOnPath;
                        tangent = tangent3;
                        return index;
                    }
                    if (distance < resultDistance)
                    {
                        result = index;
                        resultDistance = distance;
                        resultPoint = pointOnPath;
                        tangent = tangent3;
                    }
                }
            }
            return result;
        }
        

        #region CanvasDrawing

        /// <summary>
        /// Builds one four-cornered Polygon per polyline piece, extending height units to one side
        /// of the piece and 5 units to the other.
        /// </summary>
        public static Polygon[] GetPolygonBoxesForFigure(PathFigure figure, double height)
        {
            var points = new List<Point>();
            points.Add(figure.StartPoint);

            // The start point now appears twice. The zero-length check below removes the copy.
            points.AddRange(GetPointsOfFlattenedFigure(figure));

            for (int i = 1; i < points.Count - 1; i++)
            {
                var oldLine = points[i] - points[i - 1];
                var newLine = points[i + 1] - points[i];

                // Vector.AngleBetween gives signed degrees. Vertices turning less than 10 degrees,
                // with an incoming piece shorter than 250, are merged away. Stepping i back
                // rechecks the vertex that moved into position i.
                var test = Vector.AngleBetween(oldLine, newLine);
                if (Math.Abs(test) < 10 || oldLine.Length == 0)
                {
                    
                    if (oldLine.Length < 250)
                    {
                        points.RemoveAt(i);
                        i--;
                    }
                        
                }
            }

            // Each box spans the pair's endpoints. Its far edge is shifted by the GetPerpendicular
            // vector normalized to height.
            var result = new List<Polygon>();
            for (int i = 1; i < points.Count; i++)
            {
                var oldLine = points[i - 1] - points[i];
                oldLine = oldLine.GetPerpendicular();
                oldLine.Normalize();
                oldLine *= height;

                // The Rotate(180) copy, rescaled to 5, forms the other edge of the box.
                var bottomVector = oldLine.Rotate(180);
                bottomVector.Normalize();
                bottomVector *= 5;

                result.Add(new Polygon(new[]
                {
                    points[i - 1] + oldLine,
                    points[i] + oldLine,
                    points[i] + bottomVector,
                    points[i - 1] + bottomVector
                }));

            }
            return result.ToArray();

        }




        #endregion

        #region Draw on screen

        /// <summary>
        /// Flattens the figure and trims startMargin and endMargin of path length from its two
        /// ends. The result is a figure of straight LineSegments. Figures with fewer than two
        /// vertices come back unchanged.
        /// </summary>
        public static PathFigure GetFigureWithMargin(PathFigure pathFigure, double startMargin, double endMargin)
        {
            var figure = pathFigure.GetFlattenedPathFigure();

            var points = GetPointsOfFlattenedFigure(figure).ToArray();
            if (points.Length < 2)
                return pathFigure;

            // These defaults remain when a margin is at least the whole length: the start stays at
            // the first vertex, and the end lands on the second-to-last vertex.
            int startIndex = 0;
            var endIndex = points.Length - 2;


            //walk from the start until the start margin is exceeded
            double maxLength = 0;
            double startDistanceToPoint = 0;
            double endDistanceToPoint = 0;
            // Finds the piece where the running length first passes startMargin, and how far into
            // that piece the cut lies.
            for (int i = 1; i < points.Length; i++)
            {
                var vector = points[i] - points[i - 1];
                if (maxLength + vector.Length > startMargin)
                {
                    startIndex = i - 1;
                    startDistanceToPoint = startMargin - maxLength;
                    break;
                }
                else
                {
                    maxLength += vector.Length;
                }
            }

            //walk from the end until the end margin is exceeded
            maxLength = 0;
            // Walks backward. endDistanceToPoint is measured forward from points[endIndex], so it
            // is the piece length minus the part of the margin that falls inside it.
            for (int i = points.Length - 2; i >= 0; i--)
            {
                var vector = points[i] - points[i + 1];
                if (maxLength + vector.Length > endMargin)
                {
                    endIndex = i;
                    endDistanceToPoint = maxLength + vector.Length - endMargin;
                    break;
                }
                else
                {
                    maxLength += vector.Length;
                }
            }

            var pointList = new List<Point>();
            // For example, (0,0), (10,0), (30,0) with both margins 5 yields (5,0), (10,0), (25,0).
            pointList.Add(GetPositionInVector(points[startIndex], points[startIndex + 1], startDistanceToPoint));


            for (int i = startIndex + 1; i <= endIndex; i++)
                pointList.Add(points[i]);

            pointList.Add(GetPositionInVector(points[endIndex], points[endIndex + 1], endDistanceToPoint));
            return new PathFigure(pointList.First(), pointList.Skip(1).Select(a => new LineSegment(a, true)), false);
        }

        /// <summary>
        /// Moves distance units from from toward to. Equal points make Normalize produce NaN.
        /// </summary>
        private static Point GetPositionInVector(Point from, Point to, double distance)
        {
            var vector = to - from;
            vector.Normalize();
            vector *= distance;
            return from + vector;
        }

        #endregion

        #region Curve Offset
        /// <summary>
        /// Builds a polyline offset from the flattened curve by offset along each vertex's
        /// perpendicular. Offset points whose probe lines cross earlier ones are dropped, then
        /// sharp spikes are removed. debugDC, when given, receives coloured probe lines.
        /// </summary>
        public static PathFigure CreateOffsetCurve(PathFigure curve, double offset, double spaceAboveTheLine = 0, DrawingContext debugDC = null)
        {
            if (!IsFlattenedPathFigure(curve))
                curve = curve.GetFlattenedPathFigure();

            var points = GetPointsOfFlattenedFigure(curve).ToArray();
            // Fewer than two vertices give an empty figure.
            if (points.Length <= 1)
                return new PathFigure();

            var list = new List<LineSegment>();
            var usedLineSegments = new List<Point[]>();

            // The first vertex uses the direction of the first piece, since it has no earlier
            // piece.
            var vector = points[0] - points[1];
            if (vector.Length > 0)
            {
                vector = vector.GetPerpendicular();
                vector.Normalize();

                Point first = vector * offset + points[0];
                Point second = vector*(offset+spaceAboveTheLine) + points[0];
                list.Add(new LineSegment(first, true));
                // A probe runs from the curve vertex out to offset plus spaceAboveTheLine. Probes
                // crossing each other mark places where the offset side folds over itself, as on
                // the inside of tight bends.
                usedLineSegments.Add(new Point[] {points[0],second});
            }

            
            for (int i = 1; i < points.Length; i++)
            {
                vector = points[i - 1] - points[i];
                if (vector.Length == 0)
                    continue;

                vector = vector.GetPerpendicular();
                vector.Normalize();

                vector *= offset;
                // Offset point for vertex i, from the perpendicular of the piece ending at i.
                // Repeated vertices are skipped above, because a zero vector has no perpendicular.
                var newLineVectorPart1 = vector + points[i];

                vector.Normalize();
                vector *= spaceAboveTheLine+offset;

                // Probe end for this vertex, used only for the collision test.
                var newLineVectorPart2 = vector + points[i];

                bool newLineCollidesWithOldLine = false;
                // Checks the newest probes first, and WpfGeometry.LineSegmentsIntersect decides
                // whether they cross.
                for (int j = usedLineSegments.Count - 1; j >= 0; j--)
                {
                    var usedLineSegment = usedLineSegments[j];
                    Point intersection;
                    if (!WpfGeometry.LineSegmentsIntersect(usedLineSegment[0], usedLineSegment[1], points[i], newLineVectorPart2, out intersection))
                        continue;

                    DrawDebugLine(debugDC, new Point[] { points[i], newLineVectorPart2 }, Brushes.Red);

                    newLineCollidesWithOldLine = true;

                    // A crossing with an older probe stops the check and rejects only the current
                    // point.
                    if(j != usedLineSegments.Count -1)
                        break;

                    // A crossing with the newest probe also removes the previous offset point and
                    // its probe, when more than one point exists. The loop then goes on checking
                    // older probes.
                    if (list.Count > 1)
                    {
                        list.RemoveAt(list.Count - 1);
                        DrawDebugLine(debugDC, usedLineSegments.Last(), Brushes.Gold);
                        usedLineSegments.RemoveAt(usedLineSegments.Count - 1);
                    }
                }

                if (!newLineCollidesWithOldLine)
                {
                    list.Add(new LineSegment(newLineVectorPart1, true));
                    usedLineSegments.Add(new Point[] { points[i], newLineVectorPart2 });
                    DrawDebugLine(debugDC, usedLineSegments.Last(), Brushes.LightBlue);
                }                    
            }

            // Removes spikes left where offset points were dropped.
            BreakupFigure(list);

            // If every point was removed, the original flattened curve is returned.
            if (list.Count == 0)
                return curve;

            var p = list.First().Point;
            list.RemoveAt(0);
            return new PathFigure(p, list, false);
        }

        /// <summary>
        /// Draws only when a debug context was supplied. Each line is drawn 0.5 units wide.
        /// </summary>
        private static void DrawDebugLine(DrawingContext debugDC, Point[] points, Brush brush)
        {
            if (debugDC == null)
                return;

            debugDC.DrawLine(new Pen(brush, 0.5), points[0], points[1]);
        }

        /// <summary>
        /// Removes each vertex whose two neighbours lie within 70 degrees of each other as seen
        /// from it, which marks a sharp spike. A straight pass measures 180 degrees. The first and
        /// last points always stay.
        /// </summary>
        private static void BreakupFigure(List<LineSegment> list)
        {
            for (int i = 1; i < list.Count - 1;)
            {
                var first = list[i - 1].Point - list[i].Point;
                var second = list[i + 1].Point - list[i].Point;

                var angle = Vector.AngleBetween(first, second);
                angle = Math.Abs(angle);
                if (angle < 70)
                {
                    list.RemoveAt(i);
                    // After a removal, it steps back so the previous vertex is rechecked against
                    // its new neighbour.
                    if (i > 1)
                        i--;
                }
                else
                {
                    i++;
                }
            }
        }

        #endregion

        #region SVG
        /// <summary>
        /// Each polygon becomes one closed figure. A polygon with no points makes First throw
        /// InvalidOperationException.
        /// </summary>
        public static PathGeometry CreateGeometryFromPolygon(IEnumerable<Polygon> polygons)
        {
            var geometry = new PathGeometry();
            foreach (var polygon in polygons)
            {
                var figure = new PathFigure();
                figure.StartPoint = polygon.Points.First();
                figure.IsClosed = true;
                figure.Segments.Add(new PolyLineSegment(polygon.Points.Skip(1), true));
                geometry.Figures.Add(figure);
            }
            return geometry;
        }

        /// <summary>
        /// Appends the existing Bezier segments in reverse, with swapped controls and without
        /// stroke, so the figure returns to its start along the same curve. Any segment that is not
        /// a BezierSegment throws InvalidCastException.
        /// </summary>
        public static void CloseBezierFigure(PathFigure figure)
        {
            // The array is copied first, because segments are appended to the same collection
            // inside the loop.
            var lineSegments = figure.Segments.Select(a => (BezierSegment)a).ToArray();
            for (int i = lineSegments.Length - 1; i >= 0; i--)
            {
                var lineSegment = lineSegments[i];
                var endPoint = i == 0 ? figure.StartPoint : lineSegments[i - 1].Point3;
                // For segments A (S→P1) and B (P1→P2), this appends B reversed (P2→P1) and then A
                // reversed (P1→S).
                figure.Segments.Add(new BezierSegment(lineSegment.Point2, lineSegment.Point1, endPoint, false));
            }
        }
        #endregion
    }
}
