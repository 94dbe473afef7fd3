using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace MineTro.Utils
{
    /// <summary>
    /// Plane geometry on System.Drawing points and rectangles. The polygon work is handed on to
    /// <see cref="WpfGeometry"/>.
    /// </summary>
    public static class Geometry
    {
        #region Points and rectangles
        public static PointF Middle(this RectangleF rect)
        {
            return new PointF(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }

        public static PointF Middle(PointF p1, PointF p2)
        {
            return new PointF((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
        }

        /// <summary>
        /// The displacement from p1 to p2.
        /// </summary>
        public static SizeF Displacement(PointF p1, PointF p2)
        {
            return new SizeF(p2.X - p1.X, p2.Y - p1.Y);
        }

        /// <summary>
        /// The move from p1 to p2, the same as <see cref="Displacement"/>.
        /// </summary>
        public static SizeF Deplacement(PointF p1, PointF p2)
        {
            return Displacement(p1, p2);
        }

        public static float Length(SizeF size)
        {
            return (float)Math.Sqrt(size.Width * size.Width + size.Height * size.Height);
        }

        public static RectangleF GetBounds(params PointF[] points)
        {
            if (points == null || points.Length == 0)
                return RectangleF.Empty;
            float left = points.Min(p => p.X), top = points.Min(p => p.Y);
            return new RectangleF(left, top, points.Max(p => p.X) - left, points.Max(p => p.Y) - top);
        }

        public static RectangleF GetBounds(this IEnumerable<PointF> points)
        {
            return GetBounds(points.ToArray());
        }

        /// <summary>
        /// The four corners of the rectangle, clockwise from the top left.
        /// </summary>
        public static IEnumerable<PointF> GetVertices(RectangleF rect)
        {
            yield return new PointF(rect.Left, rect.Top);
            yield return new PointF(rect.Right, rect.Top);
            yield return new PointF(rect.Right, rect.Bottom);
            yield return new PointF(rect.Left, rect.Bottom);
        }

        /// <summary>
        /// True when the rectangle has no area.
        /// </summary>
        public static bool IsEmpty(RectangleF rect)
        {
            return !(rect.Width > 0 && rect.Height > 0);
        }

        public static bool IsNaN(PointF point)
        {
            return float.IsNaN(point.X) || float.IsNaN(point.Y);
        }

        public static bool IsNaN(RectangleF rect)
        {
            return float.IsNaN(rect.X) || float.IsNaN(rect.Y) || float.IsNaN(rect.Width) || float.IsNaN(rect.Height);
        }

        public static bool IsNaN(GraphicsPath path)
        {
            return path.PointCount > 0 && path.PathPoints.Any(IsNaN);
        }

        public static bool IsAlmostEquals(double d1, double d2, double margin)
        {
            return Math.Abs(d1 - d2) <= margin;
        }

        public static bool IsAlmostEquals(float f1, float f2, float margin)
        {
            return Math.Abs(f1 - f2) <= margin;
        }

        public static bool IsAlmostEquals(SizeF s1, SizeF s2, float margin)
        {
            return IsAlmostEquals(s1.Width, s2.Width, margin) && IsAlmostEquals(s1.Height, s2.Height, margin);
        }

        public static bool IsAlmostEquals(RectangleF r1, RectangleF r2, float margin)
        {
            return IsAlmostEquals(r1.Location.X, r2.Location.X, margin) && IsAlmostEquals(r1.Location.Y, r2.Location.Y, margin)
                && IsAlmostEquals(r1.Size, r2.Size, margin);
        }

        public static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        public static double ToDegres(this double radians)
        {
            return radians * 180 / Math.PI;
        }
        #endregion

        #region Intersections
        /// <summary>
        /// True when the segment from p1 to p2 has a point inside the rectangle or crosses its border.
        /// </summary>
        public static bool RectIntersectsSegment(RectangleF rect, PointF p1, PointF p2)
        {
            PointF at;
            return rect.Contains(p1) || rect.Contains(p2) || RectIntersectsSegmentAt(rect, p1, p2, out at);
        }

        /// <summary>
        /// Where the segment from p1 to p2 first crosses the border of the rectangle, seen from p1;
        /// p2 when it does not.
        /// </summary>
        public static PointF RectIntersectsSegmentAt(RectangleF rect, PointF p1, PointF p2)
        {
            PointF at;
            return RectIntersectsSegmentAt(rect, p1, p2, out at) ? at : p2;
        }

        public static bool RectIntersectsSegmentAt(RectangleF rect, PointF p1, PointF p2, out PointF intersection)
        {
            intersection = PointF.Empty;
            double best = double.MaxValue;
            var corners = GetVertices(rect).ToArray();
            for (int i = 0; i < 4; i++)
            {
                System.Windows.Point at;
                if (WpfGeometry.LineSegmentsIntersect(ToPoint(p1), ToPoint(p2), ToPoint(corners[i]), ToPoint(corners[(i + 1) % 4]), out at))
                {
                    double distance = (at - ToPoint(p1)).Length;
                    if (distance < best)
                    {
                        best = distance;
                        intersection = new PointF((float)at.X, (float)at.Y);
                    }
                }
            }
            return best != double.MaxValue;
        }

        /// <summary>
        /// Where the line through p1 and p2 crosses the border of the rectangle.
        /// </summary>
        public static bool RectIntersectsLineAt(RectangleF rect, PointF p1, PointF p2, out PointF result1, out PointF result2)
        {
            System.Windows.Point r1, r2;
            bool found = WpfGeometry.RectIntersectsLineAt(new System.Windows.Rect(rect.X, rect.Y, rect.Width, rect.Height), ToPoint(p1), ToPoint(p2), out r1, out r2);
            result1 = new PointF((float)r1.X, (float)r1.Y);
            result2 = new PointF((float)r2.X, (float)r2.Y);
            return found;
        }

        /// <summary>
        /// True when the outline of the path passes through the rectangle or the path contains it.
        /// </summary>
        public static bool RectIntersectsPath(RectangleF rect, GraphicsPath path)
        {
            if (path == null || path.PointCount == 0)
                return false;
            using (var flat = (GraphicsPath)path.Clone())
            {
                flat.Flatten();
                var points = flat.PathPoints;
                for (int i = 0; i < points.Length; i++)
                {
                    if (RectIntersectsSegment(rect, points[i], points[(i + 1) % points.Length]))
                        return true;
                }
                return flat.IsVisible(Middle(rect));
            }
        }
        #endregion

        #region Polygons
        /// <summary>
        /// The convex hull of the points, clockwise on the screen (y down), starting at the lowest
        /// leftmost point; null when there are no points.
        /// </summary>
        public static List<PointF> GetOutline(IEnumerable<PointF> points)
        {
            if (points == null)
                return null;
            var sorted = points.Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (sorted.Count < 3)
                return sorted.Count == 0 ? null : sorted;
            var hull = new List<PointF>();
            // Andrew's monotone chain: the lower then the upper chain, dropping every turn the wrong way.
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (var p in sorted)
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
                sorted.Reverse();
            }
            return hull;
        }

        public static List<PointF> GetWiderPolygon(IEnumerable<PointF> convexPoly, float margin)
        {
            var wider = WpfGeometry.GetWiderPolygon(ToPoints(convexPoly), margin);
            return wider == null ? null : ToPointFs(wider).ToList();
        }

        /// <summary>
        /// The outline of the convex polygon with its corners rounded by the radius.
        /// </summary>
        public static GraphicsPath GetRoundedOutline(IEnumerable<PointF> poly, float radius)
        {
            var path = new GraphicsPath();
            var points = ToPointFs(WpfGeometry.GetRoundedOutline(ToPoints(poly), radius, true, true).GetFlattenedPathGeometry().GetAllPoints()).ToArray();
            if (points.Length > 1)
                path.AddPolygon(points);
            return path;
        }

        public static void GetConvexPolygonDistance(IEnumerable<PointF> poly1, IEnumerable<PointF> poly2, SizeF direction, bool hitTestOptimize, out float before, out float after)
        {
            double b, a;
            WpfGeometry.GetConvexPolygonDistance(ToPoints(poly1), ToPoints(poly2), new System.Windows.Vector(direction.Width, direction.Height), hitTestOptimize, out b, out a);
            before = (float)b;
            after = (float)a;
        }

        /// <summary>
        /// Moves the points with the plane when one end of a line is dragged from oldPoint to
        /// newPoint while the other end stays at fixedPoint: they are turned and scaled about
        /// fixedPoint as the line is. False, with the points unchanged, when oldPoint is fixedPoint.
        /// </summary>
        public static bool TryDragSpace(PointF fixedPoint, PointF oldPoint, PointF newPoint, List<PointF> points)
        {
            double ox = oldPoint.X - fixedPoint.X, oy = oldPoint.Y - fixedPoint.Y;
            double nx = newPoint.X - fixedPoint.X, ny = newPoint.Y - fixedPoint.Y;
            double norm = ox * ox + oy * oy;
            if (norm == 0)
                return false;
            // The complex quotient new / old gives the turn and scale in one factor.
            double re = (nx * ox + ny * oy) / norm, im = (ny * ox - nx * oy) / norm;
            for (int i = 0; i < points.Count; i++)
            {
                double x = points[i].X - fixedPoint.X, y = points[i].Y - fixedPoint.Y;
                points[i] = new PointF((float)(fixedPoint.X + x * re - y * im), (float)(fixedPoint.Y + x * im + y * re));
            }
            return true;
        }
        #endregion

        private static float Cross(PointF o, PointF a, PointF b)
        {
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }

        private static System.Windows.Point ToPoint(PointF point)
        {
            return new System.Windows.Point(point.X, point.Y);
        }

        private static IEnumerable<System.Windows.Point> ToPoints(IEnumerable<PointF> points)
        {
            return points == null ? null : points.Select(ToPoint).ToList();
        }

        private static IEnumerable<PointF> ToPointFs(IEnumerable<System.Windows.Point> points)
        {
            return points.Select(p => new PointF((float)p.X, (float)p.Y));
        }
    }
}
