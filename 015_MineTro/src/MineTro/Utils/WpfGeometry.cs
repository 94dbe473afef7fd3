/*
 * Static geometry routines over WPF Point, Vector and Rect values for polygons, rectangles and
 * line segments. Most polygon walks go through GetPointEnumerator, which repeats the first vertex
 * at the end so that every consecutive pair is an edge, including the closing one. Intersection
 * hits are kept only inside boxes widened by Tolerance, so rounding error on an edge still counts.
 * Overlap and distance tests project whole polygons onto edge normals with ProjectPolygon. Rounded
 * and chamfered outlines all write into a StreamGeometryContext through AddPolygon, and the convex
 * hull round-trips through System.Drawing PointF values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MineTro.Utils
{
    public static class WpfGeometry
    {
        /// <summary>
        /// Shared epsilon: used as the inflation for containment checks, as the minimum corner
        /// radius, and against squared lengths (often doubled) to skip degenerate edges and axes;
        /// internal so the rest of the assembly can use the same value.
        /// </summary>
        internal const double Tolerance = 1e-10;

        /// <summary>
        /// Builds the four corners of a band of the given thickness around the segment, in
        /// perimeter order: start side, then the opposite start side, then the matching end
        /// corners. For start (0,0), end (10,0) and thickness 4, the corners sit 2 units above and
        /// below each end.
        /// </summary>
        public static Point[] CreateLinePolygon(Point startPoint, Point endPoint, double thickness)
        {
            // Only the direction of this vector matters, because its perpendicular is normalized
            // before use.
            Vector oVector = startPoint - endPoint;

            // Coincident points give no direction, and normalizing a zero vector would produce NaN
            // corners, so an empty array is returned instead.
            if (oVector.Length == 0) return new Point[] { };

            double halfThickness = thickness / 2;

            Vector normal = oVector.GetPerpendicular();
            normal.Normalize();
            Point[] points = new Point[4];

            points[0] = startPoint - (halfThickness * normal);
            points[1] = startPoint + (halfThickness * normal);
            points[2] = endPoint + (halfThickness * normal);
            points[3] = endPoint - (halfThickness * normal);

            return points;
        }

        /// <summary>
        /// Dot product; for example, (1,2)·(3,4) = 11.
        /// </summary>
        public static double ScalarProduct(Vector v1, Vector v2)
        {
            return (v1.X * v2.X + v1.Y * v2.Y);
        }

        /// <summary>
        /// Returns the z-component of the cross-product.
        /// </summary>
        public static double VectorProduct(Vector v1, Vector v2)
        {
            // Positive when v2 turns counter-clockwise from v1 in math axes (clockwise on a y-down
            // screen). For example, (1,0)×(0,1) = 1.
            return (v1.X * v2.Y) - (v2.X * v1.Y);
        }

        /// <summary>
        /// Order matters: the result points from p1 toward p2.
        /// </summary>
        public static Vector Displacement(Point p1, Point p2)
        {
            return p2 - p1;
        }

        /// <summary>
        /// Returns the smallest rectangle containing all points. If there are
        /// no points, an empty rectangle at the origin will be returned.
        /// </summary>
        public static Rect GetBounds(params Point[] points)
        {
            // The cast is required: passing the array directly would bind again to this params
            // overload and recurse forever.
            return GetBounds((IEnumerable<Point>)points);
        }

        /// <summary>
        /// Returns the smallest rectangle containing all points. If the enumerable
        /// is null or empty, an empty rectangle at the origin will be returned.
        /// </summary>
        public static Rect GetBounds(IEnumerable<Point> points)
        {
            // default(Rect) is a zero-size rectangle at (0,0), not Rect.Empty.
            if (points == null) return default(Rect);

            using (IEnumerator<Point> enumerator = points.GetEnumerator())
            {
                if (!enumerator.MoveNext()) return default(Rect);

                // Starts as a zero-size rectangle on the first point and grows one point at a
                // time.
                Rect r = new Rect(enumerator.Current, new Vector(0, 0));

                while (enumerator.MoveNext())
                {
                    Point nextPoint = enumerator.Current;

                    if (nextPoint.X < r.X)
                    {
                        // The right edge must be saved first, because moving X alone would shift
                        // the whole rectangle. For example, X=5 and Width=3 (right edge 8) with a
                        // point at X=2 become X=2 and Width=6.
                        double rightEdge = r.Right;
                        r.X = nextPoint.X;
                        r.Width = rightEdge - r.X;
                    }
                    else if (nextPoint.X > r.Right)
                    {
                        r.Width = nextPoint.X - r.X;
                    }

                    // Same treatment on the vertical axis, keeping the bottom edge fixed when the
                    // top moves up.
                    if (nextPoint.Y < r.Y)
                    {
                        double bottomEdge = r.Bottom;
                        r.Y = nextPoint.Y;
                        r.Height = bottomEdge - r.Y;
                    }
                    else if (nextPoint.Y > r.Bottom)
                    {
                        r.Height = nextPoint.Y - r.Y;
                    }
                }

                return r;
            }
        }

        /// <summary>
        /// Returns the vertices of a rectangle as a closed sequence that starts and
        /// ends at the top-left corner.
        /// </summary>
        public static IEnumerable<Point> GetVertices(Rect rect)
        {
            // Five points, with the start repeated, so that consecutive pairs give all four sides.
            yield return rect.TopLeft;
            yield return rect.BottomLeft;
            yield return rect.BottomRight;
            yield return rect.TopRight;
            yield return rect.TopLeft;
        }

        /// <summary>
        /// Returns up to two points of intersection between the specified line and
        /// the specified rectangle. 
        /// </summary>
        public static bool RectIntersectsLineAt(Rect rect, Point p1, Point p2,
            out Point result1, out Point result2)
        {
            // NaN marks a result slot as not yet filled.
            result1 = new Point(Double.NaN, Double.NaN);
            result2 = new Point(Double.NaN, Double.NaN);
            Point intersection;
            // Hits are checked against a slightly enlarged rectangle so that points computed on a
            // side with rounding error are still accepted.
            Rect inflated = rect.GetInflated(Tolerance);

            using (IEnumerator<Point> vertexEnumerator = GetVertices(rect).GetEnumerator())
            {
                if (!vertexEnumerator.MoveNext()) return false;

                Point c1 = vertexEnumerator.Current;

                while (vertexEnumerator.MoveNext())
                {
                    Point c2 = vertexEnumerator.Current;
                    if (LinesIntersect(c1, c2, p1, p2, out intersection))
                    {
                        if (inflated.Contains(intersection))
                        {
                            if (Double.IsNaN(result1.X))
                            {
                                result1 = intersection;
                            }
                            else if (intersection != result1)
                            {
                                result2 = intersection;
                                // Stops at the second distinct hit.
                                return true;
                            }
                        }
                    }

                    c1 = c2;
                }
            }

            // True when at least one hit was found; result2 stays NaN if there was only one.
            return !Double.IsNaN(result1.X);
        }

        /// <summary>
        /// Returns the portion of the line that is within the specified convex polygon.
        /// The polygon can be concave as well, but only the first intersection point will be 
        /// reported. 
        /// </summary>
        /// <param name="polygon">Polygon to intersect with.</param>
        /// <param name="line">Line to intersect with.</param>
        /// <returns>The portion that is within the polygon, if any.</returns>
        public static Line2D ConvexPolygonIntersectsLineAt(IEnumerable<Point> polygon, Line2D line)
        {
            Point p1, p2;
            // The bool result is ignored, so a miss yields a Line2D whose endpoints are NaN
            // points.
            ConvexPolygonIntersectsLineAt(polygon, line.StartPoint, line.EndPoint, out p1, out p2);
            return new Line2D(p1, p2);
        }

        /// <summary>
        /// Returns the portion of the line that is within the specified convex polygon.
        /// The polygon can be concave as well, but only the first intersection point will be 
        /// reported. 
        /// </summary>
        /// <param name="polygon">Polygon to intersect with.</param>
        /// <param name="line">Line to intersect with.</param>
        /// <param name="intersectionP1">The first point of intersection.</param>
        /// <param name="intersectionEdge1">The edge that intersectionP1 intersects with.</param>
        /// <param name="intersectionP2">The second point of intersection.</param>
        /// <param name="intersectionEdge2">The edge that intersectionP2 intersects with.</param>
        public static bool ConvexPolygonIntersectsLineAt(IEnumerable<Point> polygon, Line2D line,
            out Point intersectionP1, out Line2D intersectionEdge1, out Point intersectionP2,
            out Line2D intersectionEdge2)
        {
            Point intersection;
            // NaN points and null edges are what callers see for each slot that was not filled.
            intersectionP1 = intersectionP2 = new Point(Double.NaN, Double.NaN);
            intersectionEdge1 = null;
            intersectionEdge2 = null;
            Rect bounds;
            Point? prev;
            int numIntersections = 0;

            // The enumerator closes the polygon, so the edge from the last vertex back to the
            // first is tested as well.
            using (IEnumerator<Point> enumerator = GetPointEnumerator(polygon))
            {
                if (!enumerator.MoveNext()) return false;

                prev = enumerator.Current;

                while (enumerator.MoveNext())
                {
                    if (LinesIntersect(prev.Value, enumerator.Current, line.StartPoint, line.EndPoint, out intersection))
                    {
                        // The hit is kept only if it lies within the current edge's bounding box
                        // widened by Tolerance, which limits accepted points to the edge's extent.
                        bounds = new Rect(prev.Value, enumerator.Current).GetInflated(Tolerance);
                        if (bounds.Contains(intersection))
                        {
                            if (numIntersections == 0)
                            {
                                intersectionP1 = intersection;
                                intersectionEdge1 = new Line2D(prev.Value, enumerator.Current);
                                numIntersections++;
                            }
                            else if (numIntersections == 1 && intersectionP1 != intersection)
                            {
                                intersectionP2 = intersection;
                                intersectionEdge2 = new Line2D(prev.Value, enumerator.Current);
                                return true;
                            }
                        }
                    }

                    prev = enumerator.Current;
                }
            }

            return (numIntersections != 0);
        }

        /// <summary>
        /// Returns the portion of the line that is within the specified convex polygon.
        /// The polygon can be concave as well, but only the first intersection point will be 
        /// reported. 
        /// </summary>
        /// <param name="polygon">Polygon to intersect with.</param>
        /// <param name="lineP1">The first end-point of the line to intersect.</param>
        /// <param name="lineP2">The second end-point of the line to intersect.</param>
        /// <param name="intersectionP1">The first point of intersection.</param>
        /// <param name="intersectionP2">The second point of intersection.</param>
        /// <returns>True if an intersection point is found; otherwise, false.</returns>
        public static bool ConvexPolygonIntersectsLineAt(IEnumerable<Point> polygon, Point lineP1,
            Point lineP2, out Point intersectionP1, out Point intersectionP2)
        {
            // Delegates to the overload that also reports edges and discards the edge outputs.
            Point p1, p2;
            Line2D l1, l2;
            bool result = ConvexPolygonIntersectsLineAt(polygon, new Line2D(lineP1, lineP2),
                out p1, out l1, out p2, out l2);
            intersectionP1 = p1; intersectionP2 = p2;
            return result;
        }

        /// <summary>
        /// Returns true if the polygon intersects with the rect.
        /// </summary>
        public static bool ConvexPolygonIntersectsWithRect(IEnumerable<Point> polygon, Rect rect)
        {
            // Tests each rectangle side as a line against the polygon and accepts the first hit
            // lying within the slightly enlarged rectangle.
            Rect inflated = rect.GetInflated(Tolerance);

            IEnumerable<Point> vertices = GetVertices(rect);
            Point start = vertices.First();
            Point intersection1, intersection2;

            foreach (Point end in vertices.Skip(1).Concat(new[] { start }).ToArray())
            {
                ConvexPolygonIntersectsLineAt(polygon, start, end, out intersection1, out intersection2);
                // A missed slot holds NaN, which fails every comparison inside Contains, so only
                // real hits can return true.
                if (inflated.Contains(intersection1) || inflated.Contains(intersection2))
                    return true;

                start = end;
            }

            return false;
        }

        /// <summary>
        /// Narrowing to float drops precision beyond single-precision range.
        /// </summary>
        private static System.Drawing.PointF PointToPointF(System.Windows.Point point)
        {
            return new System.Drawing.PointF((float)point.X, (float)point.Y);
        }

        private static System.Drawing.RectangleF RectToRectF(System.Windows.Rect rect)
        {
            return new System.Drawing.RectangleF((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
        }

        /// <summary>
        /// Generates the convex hull of a polygon.
        /// </summary>
        /// <param name="poly">The polygon to produce a convex hull from.</param>
        /// <returns>The vertices of the convex hull of the polygon.</returns>
        public static IEnumerable<Point> GetConvexHull(this IEnumerable<Point> poly)
        {
            // The input is converted lazily to PointF for Geometry.GetOutline and the result back
            // to Point. poly is enumerated again by the orientation check, so it must be
            // re-enumerable.
            var output = PointsFromOutline(Geometry.GetOutline(PointsToPointFs(poly))).ToList();

            // The hull list is reversed whenever the input is not reported as a clockwise convex
            // polygon, so the input's orientation decides the order of the result.
            if (ExtensionMethods.IsClockwiseConvexPolygon(poly) == false)
            {
                output.Reverse();
            }

            return output;
        }


        /// <summary>
        /// Same as GetWiderPolygon with isClockwise false.
        /// </summary>
        public static IEnumerable<Point> InflatePolygon(IEnumerable<Point> poly, double amount)
        {
            return GetWiderPolygon(poly, amount);
        }

        private static IEnumerable<System.Drawing.PointF> PointsToPointFs(IEnumerable<System.Windows.Point> points)
        {
            foreach (Point point in points)
                yield return PointToPointF(point);
        }

        /// <summary>
        /// Converts lazily, one point per enumeration step.
        /// </summary>
        private static IEnumerable<System.Windows.Point> PointsFromOutline(IEnumerable<System.Drawing.PointF> points)
        {
            foreach (System.Drawing.PointF point in points)

                yield return new Point(point.X, point.Y);
        }

        /// <summary>
        /// "Inflates" the polygon by offsetting its edges by the specified width.
        /// Only works with convex polygons whose vertices are in counter-clockwise order.
        /// </summary>
        public static List<Point> GetWiderPolygon(this IEnumerable<Point> convexPoly, double buffer)
        {
            // Uses the counter-clockwise setting (isClockwise false).
            return GetWiderPolygon(convexPoly, buffer, false);
        }

        /// <summary>
        /// "Inflates" the geometry by increasing the width in its perimeter and offsets the vertices by the specified
        /// width. Only works with convex polygons.
        /// </summary>
        /// <returns>List of Points which the vertices of the inflated polygon.</returns>
        public static List<Point> GetWiderPolygon(IEnumerable<Point> convexPoly, double offset, bool isClockwise)
        {
            // Returns null for null input or fewer than three points, and throws on a negative
            // offset. Each new vertex is where the two edges meeting at the old vertex cross after
            // each is shifted by offset along its unit normal.
            if (convexPoly == null) return null;
            if (offset < 0) throw new ArgumentOutOfRangeException();

            List<Point> poly = new List<Point>(convexPoly);
            int origPointCount = poly.Count;
            if (origPointCount < 3) return null;

            List<Point> widerPoly = new List<Point>(poly.Count);

            for (int i = 0; i < poly.Count; i++)
            {
                // Indices wrap around, so vertex 0 uses the last point as its predecessor and the
                // last vertex uses point 0 as its successor.
                Point p0 = poly[(i - 1 + poly.Count) % poly.Count];
                Point p1 = poly[i];
                Point p2 = poly[(i + 1) % poly.Count];

                Vector v1 = (p1 - p0);
                Vector v2 = (p2 - p1);

                Vector v1p = v1.GetPerpendicular();
                Vector v2p = v2.GetPerpendicular();

                v1p.Normalize();
                v2p.Normalize();

                // Negating the normals flips the side the edges are pushed to, matching the
                // declared vertex order.
                if (isClockwise == false)
                {
                    v1p.Negate();
                    v2p.Negate();
                }

                // newp0 lies on the shifted incoming edge and newp1 on the shifted outgoing edge;
                // each line keeps the direction of its original edge.
                Point newp0 = p0 + offset * v1p;
                Point newp1 = p1 + offset * v2p;

                Point intersection;

                // If the shifted lines do not meet, as with collinear edges, the vertex is simply
                // pushed along the outgoing normal. With offset 1, each corner of a square ends up
                // 1 unit from both of its edges' original lines.
                if (LinesIntersect(newp0, newp0 + v1, newp1, newp1 + v2, out intersection) == false)
                    intersection = newp1;

                widerPoly.Add(intersection);
            }
            return widerPoly;
        }

        /// <summary>
        /// Similar to GetOutline(), but the corners are rounded instead.
        /// This is for CONVEX POLYGONS.
        /// </summary>
        /// <param name="poly">The points of the original polygon.</param>
        /// <param name="radius">The radius amount of the rounding.</param>
        /// <param name="isFilled">Is the geometry to be filled or not</param>
        /// <param name="isClosed">Is the geometry to be closed or not</param>
        public static StreamGeometry GetRoundedOutline(this IEnumerable<Point> poly, double radius, bool isFilled = true, bool isClosed = true)
        {
            // With EvenOdd fill, overlapping parts of the figure are left unfilled.
            StreamGeometry geometry = new StreamGeometry();

            geometry.FillRule = FillRule.EvenOdd;
            // The context must be disposed before the geometry is returned; the using block
            // commits the drawn figure to the StreamGeometry.
            using (var ctx = geometry.Open())
            {
                AddRoundedPolygon(ctx, poly, radius, isFilled, isClosed);
            }

            return geometry;
        }

        /// <summary>
        /// Similar to GetOutline(), but the corners are chamfered instead.
        /// This is for CONVEX POLYGONS.
        /// </summary>
        /// <param name="poly">The points of the original polygon.</param>
        /// <param name="radius">The radius amount of the chamfering.</param>
        /// <param name="isFilled">Is the geometry to be filled or not</param>
        /// <param name="isClosed">Is the geometry to be closed or not</param>
        public static StreamGeometry GetChamferedOutline(IEnumerable<Point> poly, double radius, bool isFilled, bool isClosed)
        {
            StreamGeometry geometry = new StreamGeometry();

            geometry.FillRule = FillRule.EvenOdd;
            using (var ctx = geometry.Open())
            {
                AddChamferedPolygon(ctx, poly, radius, isFilled, isClosed);
            }

            return geometry;
        }

        /// <summary>
        /// Connecting to GetRoundedOutline(), but in a StreamGeometryContext.
        /// </summary>
        public static void AddRoundedPolygon(this StreamGeometryContext ctx, IEnumerable<Point> poly, double radius, bool isFilled, bool isClosed)
        {
            // Extension form, so several outlines can be drawn into one context.
            AddPolygon(ctx, poly, radius, isFilled, isClosed, CornerStyle.Rounded);
        }

        /// <summary>
        /// Connecting to GetChamferedOutline(), but in a StreamGeometryContext.
        /// </summary>
        public static void AddChamferedPolygon(this StreamGeometryContext ctx, IEnumerable<Point> poly, double radius, bool isFilled, bool isClosed)
        {
            AddPolygon(ctx, poly, radius, isFilled, isClosed, CornerStyle.Chamfered);
        }

        /// <summary>
        /// Adds the polygon with rounded or chamfered corners to the context.
        /// Only accurate with convex polygons.
        /// </summary>
        private static void AddPolygon(StreamGeometryContext ctx, IEnumerable<Point> poly, double radius, bool isFilled, bool isClosed, CornerStyle cornerStyle)
        {
            if (poly == null) return;
            // Indexed access is needed for neighbours, so an IList is used as is and any other
            // sequence is copied once.
            IList<Point> pts = poly as IList<Point> ?? new List<Point>(poly);
            if (pts.Count < 3) return;

            // A radius this small is drawn as plain straight edges; isClosed alone decides whether
            // the last point joins the first.
            if (radius < Tolerance)
            {
                ctx.BeginFigure(pts[0], isFilled, isClosed); for (int j = 1; j < pts.Count; j++) ctx.LineTo(pts[j], true, true); return;
            }

            // Tracks whether BeginFigure has been called. A closed figure begins at the first
            // corner's start point rather than at pts[0], so the closing segment ends there.
            bool firstPointSet = false;
            if (!isClosed) { firstPointSet = true; ctx.BeginFigure(pts[0], isFilled, isClosed); }
            // Closed figures round every vertex (vertex index j+1, wrapping to pts[0]). Open
            // figures round only the interior vertices, so 4 points give corners at pts[1] and
            // pts[2], and the line to pts[3] is added after the loop.
            int loopEnd = isClosed ? pts.Count : pts.Count - 2;

            for (int j = 0; j < loopEnd; j++)
            {
                Point pt1 = pts[j];
                Point vertex = pts[(j + 1) % pts.Count];
                Point pt2 = pts[(j + 2) % pts.Count];
                Vector v01 = pt1 - vertex, v02 = pt2 - vertex;
                // If either neighbour coincides with the vertex, there is no corner to shape, so a
                // straight line is drawn past it.
                if (v01.LengthSquared <= Tolerance || v02.LengthSquared <= Tolerance)
                {
                    if (!firstPointSet) { firstPointSet = true; ctx.BeginFigure(pt1, isFilled, isClosed); }
                    ctx.LineTo(pt2, true, true); continue;
                }

                // These hold the plain lengths of the two edges (not their squares) and are used
                // to cap the corner size.
                double lOldSq = v01.Length; double lNewSq = v02.Length;
                v01.Normalize(); v02.Normalize();

                // The sum of two unit edge vectors points along the corner's bisector. A near-zero
                // sum means the edges run in opposite directions (a straight pass-through), and
                // the vertex is skipped without drawing.
                Vector difference = v01 + v02;
                if (difference.LengthSquared <= Tolerance) continue;
                difference.Normalize();

                // dotProduct is the cosine and crossProduct the signed sine of the half-angle
                // between the outgoing edge and the bisector.
                double dotProduct = v02 * difference;
                double crossProduct = Vector.CrossProduct(v02, difference);
                if (dotProduct <= double.Epsilon) continue;
                // A zero sine means both edges leave the vertex in the same direction, so no arc
                // fits and a straight line is drawn instead.
                if (Math.Abs(crossProduct) <= Tolerance)
                {
                    if (!firstPointSet) { firstPointSet = true; ctx.BeginFigure(pt1, isFilled, isClosed); }
                    ctx.LineTo(pt2, true, true); continue;
                }

                // The tangent points sit at radius times the cotangent of the half-angle from the
                // vertex. At a right angle the cosine and sine are both 0.7071, so the distance
                // equals the radius.
                double distance = Math.Abs(radius * dotProduct / crossProduct);
                double cornerRadius = radius;
                // Each corner may use at most half of each edge so that neighbouring corners never
                // overlap; the radius shrinks to match. Edges of 6 and 20 with radius 5 at a right
                // angle give distance 3 and cornerRadius 3.
                if (distance > lOldSq / 2 || distance > lNewSq / 2)
                {
                    distance = Math.Min(lOldSq, lNewSq) / 2;
                    cornerRadius = Math.Abs(distance * crossProduct / dotProduct);
                }

                Point p0 = vertex + distance * v01; // start point for corner
                Point p1 = vertex + distance * v02; // end point for corner

                // At distance/dotProduct along the bisector lies the centre of the circle of
                // cornerRadius that touches both edges at p0 and p1.
                Point p2 = vertex + distance / dotProduct * difference; // middle "control" point for curve

                // This value is passed as ArcTo's rotation angle, which has no visible effect on
                // an arc with equal width and height.
                double angle = Vector.AngleBetween(p0 - p2, p1 - p2);

                if (!firstPointSet) { firstPointSet = true; ctx.BeginFigure(p0, isFilled, isClosed); }
                // For the first corner this line has zero length; for later corners it draws the
                // straight edge from the previous corner's end to this corner's start.
                ctx.LineTo(p0, true, true);

                // With vertices in clockwise screen order, a clockwise small-arc sweep from p0 to
                // p1 bends around the outside of the corner.
                if (cornerStyle == CornerStyle.Chamfered)
                    ctx.LineTo(p1, true, true); //if chamfer, here's the chamfer.
                else
                    ctx.ArcTo(p1, new Size(cornerRadius, cornerRadius),
                        angle,
                        false, SweepDirection.Clockwise, true, true); //otherwise it's rounded.
            }

            // An open figure ends with a straight segment to the last point, at index loopEnd+1
            // (Count-1).
            if (!isClosed) ctx.LineTo(pts[loopEnd + 1], true, true);
        }

        /// <summary>
        /// Projects both convex polygons onto the edge normals of each polygon and returns the largest
        /// gaps between them, scaled by the direction.
        /// 
        /// With hitTestOptimize, zero is returned as soon as an axis separating the polygons is found.
        /// </summary>
        public static void GetConvexPolygonDistance(IEnumerable<Point> poly1, IEnumerable<Point> poly2, Vector direction, bool hitTestOptimize, out double before, out double after)
        {
            // Both polygons' edge normals are tried. For poly2's axes the direction is reversed
            // because, seen from poly2, the motion runs the other way. Each output keeps the
            // larger of the two passes.
            double a, b;
            double c, d;

            GetPolygonDistance(poly1, poly2, direction, hitTestOptimize, out a, out b);
            // Under hitTestOptimize, zero from either pass means a separating axis was found, so
            // the second pass is skipped.
            if (hitTestOptimize && a == 0d)
            {
                before = after = 0d;
                return;
            }

            GetPolygonDistance(poly2, poly1, new Vector(-direction.X, -direction.Y), hitTestOptimize, out c, out d);
            if (hitTestOptimize && c == 0d)
            {
                before = after = 0d;
                return;
            }

            before = (a > c) ? a : c;
            after = (b > d) ? b : d;
        }

        private static void GetPolygonDistance(IEnumerable<Point> poly1, IEnumerable<Point> poly2, Vector direction,
            bool hitTestOptimize, out double before, out double after)
        {
            if (poly1 == null) throw new ArgumentNullException("poly1");
            if (poly2 == null) throw new ArgumentNullException("poly2");
            // A near-zero direction would make every axis unusable, so it is rejected up front.
            double dLength = Math.Sqrt(ScalarProduct(direction, direction));
            if (dLength <= 2 * Tolerance)
                throw new ArgumentOutOfRangeException("direction", "If the distance to move is 0, this algorithm has no use.");

            bool first = true;
            before = 0; after = 0;

            using (IEnumerator<Point> points = GetPointEnumerator(poly1))
            {
                // The enumerator throws on an empty polygon, so this first MoveNext always lands
                // on the first vertex.
                points.MoveNext();
                Point p1 = points.Current;
                while (points.MoveNext())
                {
                    Point p2 = points.Current;
                    Vector edge = new Vector(p2.X - p1.X, p2.Y - p1.Y);
                    // The axis is the edge's perpendicular and is not normalized; the later
                    // division by its dot product with direction cancels its length.
                    Vector axis = new Vector(-edge.Y, edge.X);
                    p1 = p2;
                    // Zero-length edges, including the one formed when the input already repeats
                    // its first point, give no axis.
                    if (ScalarProduct(axis, axis) <= 2 * Tolerance) continue;

                    double dotProduct = ScalarProduct(axis, direction);
                    double min1, max1, min2, max2;
                    ProjectPolygon(poly1, axis, out min1, out max1);
                    ProjectPolygon(poly2, axis, out min2, out max2);

                    double swap;
                    // Negating and swapping both intervals is the same as projecting onto the
                    // opposite axis, so the direction always projects positively.
                    if (dotProduct < 0)
                    {
                        dotProduct = -dotProduct;
                        swap = min1; min1 = -max1; max1 = -swap;
                        swap = min2; min2 = -max2; max2 = -swap;
                    }

                    // curmax is the gap ahead of poly1 along the direction and curmin the gap
                    // behind it. Dividing by dotProduct turns each gap into a multiple of
                    // direction. For axis (1,0), direction (2,0), poly1 on [0,3] and poly2 on
                    // [7,9]: curmax=4/2=2 and curmin=-9/2=-4.5.
                    double curmax = min2 - max1, curmin = min1 - max2;
                    if (hitTestOptimize)
                    {
                        if (curmax >= 0 || curmin >= 0)
                        {
                            before = after = 0;
                            return;
                        }
                    }

                    // Axes nearly perpendicular to the direction are skipped, since motion along
                    // direction barely changes the gap on them and dividing by the tiny dot
                    // product would blow up.
                    if (dotProduct * dotProduct < 2 * Tolerance) continue;
                    curmax /= dotProduct;
                    curmin /= dotProduct;

                    if (first)
                    {
                        before = curmax; after = curmin;
                        first = false;
                        continue;
                    }

                    // The largest value over all axes is kept, because the shapes stay apart until
                    // the last separating axis closes.
                    if (curmax > before) before = curmax;
                    if (curmin > after) after = curmin;
                }
            }

            // Throws when every edge was degenerate or perpendicular to the direction, leaving no
            // result.
            if (first) throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Projects every point in a polygon onto an axis and returns the minimum and maximum points that are on the axis.
        /// </summary>
        public static void ProjectPolygon(IEnumerable<Point> poly, Vector axis, out double min, out double max)
        {
            // Unpacks the Interval overload into two outputs.
            Interval interval = ProjectPolygon(poly, axis);
            min = interval.Min;
            max = interval.Max;
            return;
        }

        /// <summary>
        /// Projects each vertex with a dot product onto the axis. The axis is not normalized, so
        /// values are scaled by its length. Empty input throws.
        /// </summary>
        public static Interval ProjectPolygon(IEnumerable<Point> polygon, Vector axis)
        {
            if (polygon == null) throw new ArgumentNullException("polygon");

            using (IEnumerator<Point> enumerator = polygon.GetEnumerator())
            {
                if (!enumerator.MoveNext()) throw new ArgumentOutOfRangeException("polygon");
                Point p = enumerator.Current;
                Interval interval = new Interval(p.X * axis.X + p.Y * axis.Y);
                while (enumerator.MoveNext())
                {
                    p = enumerator.Current;
                    interval.Add(p.X * axis.X + p.Y * axis.Y);
                }
                return interval;
            }
        }

        /// <summary>
        /// Yields every point and then the first point again: A,B,C becomes A,B,C,A. Despite its
        /// name, lastPoint holds the first point. As an iterator, its null and empty checks throw
        /// only on the first MoveNext, not when it is called.
        /// </summary>
        internal static IEnumerator<Point> GetPointEnumerator(IEnumerable<Point> sourcePoints)
        {
            if (sourcePoints == null)
                throw new ArgumentNullException();

            using (IEnumerator<Point> sourceEnumerator = sourcePoints.GetEnumerator())
            {
                if (!sourceEnumerator.MoveNext())
                {
                    throw new ArgumentOutOfRangeException();
                }
                Point lastPoint = sourceEnumerator.Current;
                yield return sourceEnumerator.Current;

                while (sourceEnumerator.MoveNext())
                    yield return sourceEnumerator.Current;
                yield return lastPoint;
            }
        }

        /// <summary>
        /// Checks to see if two polygons overlap using the Separating Axis Theorem.
        /// </summary>
        public static bool DoPolygonsOverlap(IEnumerable<Point> polygon1, IEnumerable<Point> polygon2)
        {
            // Separating-axis test: any edge normal on which the two projections do not intersect
            // proves the shapes apart. The conclusion holds for convex polygons.
            if (polygon1 == null || polygon2 == null) return false;

            foreach (var poly in new IEnumerable<Point>[] { polygon1, polygon2 })
            {
                using (IEnumerator<Point> points = GetPointEnumerator(poly))
                {
                    points.MoveNext();
                    Point prev = points.Current;
                    while (points.MoveNext())
                    {
                        Point cur = points.Current;
                        Vector edge = new Vector(cur.X - prev.X, cur.Y - prev.Y);
                        prev = cur;
                        double edgeLength = Math.Sqrt(edge * edge);
                        // Zero-length edges have no normal to test.
                        if (edgeLength <= 2 * Tolerance) continue;

                        Vector axis = new Vector(-edge.Y, edge.X);
                        Interval p1 = ProjectPolygon(polygon1, axis);
                        Interval p2 = ProjectPolygon(polygon2, axis);
                        if (p2.Intersects(p1) == false)
                            return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Returns false if the point is NOT within the polygon.
        /// </summary>
        public static bool DoesConvexPolygonContain(IEnumerable<Point> polygon, Point point)
        {
            bool c = false;
            Rect bounds;
            // A Polygon supplies its own bounds; any other sequence is measured with GetBounds.
            if (polygon is Polygon)
            {
                bounds = (polygon as Polygon).GetBounds();
            }
            else
            {
                bounds = GetBounds(polygon);
            }

            // Quick rejection before the edge loop. The polygon is enumerated again below, so it
            // must be re-enumerable.
            if (bounds.Contains(point) == false) return false;

            int i, j = 0;
            Point[] pts = polygon.ToArray();
            int nvert = pts.Length;
            // Even-odd ray casting: j trails i, so each pass tests edge j→i. Every edge crossing a
            // rightward horizontal ray from the point toggles c. For square
            // (0,0),(10,0),(10,10),(0,10) and point (5,5), only the edge at x=10 lies to the
            // right, so c ends true.
            for (i = 0, j = nvert - 1; i < nvert; j = i++)
            {
                // The half-open Y range counts a vertex on the ray only once and excludes
                // horizontal edges, so the division below never has a zero denominator.
                if (((pts[i].Y <= point.Y && point.Y < pts[j].Y) ||
                    (pts[j].Y <= point.Y && point.Y < pts[i].Y)) &&
                    (point.X < (pts[j].X - pts[i].X) * (point.Y - pts[i].Y) /
                    (pts[j].Y - pts[i].Y) + pts[i].X))

                    c = !c;
            }

            return c;
        }


        /// <summary>
        /// Creates a vector graphic from multiple polygons.
        /// </summary>
        public static System.Windows.Media.Geometry CreateGeometryFromPolygons(IEnumerable<Polygon> polygons,
            bool isClosed, FillRule fillRule)
        {
            // Each polygon becomes a separate figure of stroked line segments. An empty Points
            // sequence makes First throw.
            PathGeometry geom = new PathGeometry();
            foreach (Polygon poly in polygons)
            {
                PathFigure figure = new PathFigure();
                figure.StartPoint = poly.Points.First();
                figure.IsClosed = isClosed;
                foreach (Point pt in poly.Points.Skip(1))
                    figure.Segments.Add(new LineSegment(pt, true));
                geom.Figures.Add(figure);
            }
            // The fill rule decides overlaps: EvenOdd leaves overlapping areas as holes, while
            // Nonzero fills them.
            geom.FillRule = fillRule;
            return geom;
        }

        /// <summary>
        /// Finds where the line through a1 and a2 meets the line through b1 and b2.
        /// </summary>
        /// <returns>False when the lines are parallel or a line has no direction.</returns>
        public static bool LinesIntersect(Point a1, Point a2, Point b1, Point b2, out Point intersection)
        {
            intersection = new Point();
            Vector a = a2 - a1, b = b2 - b1;
            double denominator = Vector.CrossProduct(a, b);
            if (denominator == 0)
                return false;
            intersection = a1 + a * (Vector.CrossProduct(b1 - a1, b) / denominator);
            return true;
        }

        /// <summary>
        /// Tests if a line segment intersects another.
        /// </summary>
        /// <param name="l1_p1">First point of the first segment.</param>
        /// <param name="l1_p2">Second point of the first segment.</param>
        /// <param name="l2_p1">First point of the second segment.</param>
        /// <param name="l2_p2">Second point of the second segment.</param>
        /// <param name="intersection">The point of intersection between the two line
        /// segments if there is intersection.</param>
        /// <returns>True if the segments intersect, otherwise false.</returns>
        public static bool LineSegmentsIntersect(Point l1_p1, Point l1_p2, Point l2_p1, Point l2_p2, out Point intersection)
        {
            // On a false result the out point is left at (0,0).
            intersection = new Point();

            // Zero-length segments never intersect.
            if (l1_p1.X == l1_p2.X && l1_p1.Y == l1_p2.Y)
                return false;

            if (l2_p1.X == l2_p2.X && l2_p1.Y == l2_p2.Y)
                return false;

            //  Check for adjoining line segments
            if ((l1_p1.X == l2_p1.X && l1_p1.Y == l2_p1.Y) ||
                (l1_p2.X == l2_p1.X && l1_p2.Y == l2_p1.Y) ||
                (l1_p1.X == l2_p2.X && l1_p1.Y == l2_p2.Y) ||
                (l1_p2.X == l2_p2.X && l1_p2.Y == l2_p2.Y))
                return false;

            // The points are value copies, so shifting them does not affect the caller. The frame
            // is moved so that l1_p1 sits at the origin.
            l1_p2.X -= l1_p1.X;
            l1_p2.Y -= l1_p1.Y;
            l2_p1.X -= l1_p1.X;
            l2_p1.Y -= l1_p1.Y;
            l2_p2.X -= l1_p1.X;
            l2_p2.Y -= l1_p1.Y;

            double len = Math.Sqrt(l1_p2.X * l1_p2.X + l1_p2.Y * l1_p2.Y);

            // dx and dy are the cosine and sine of segment 1's angle; the next lines rotate
            // segment 2 so that segment 1 lies on the positive X axis from 0 to len.
            double dy = l1_p2.Y / len;
            double dx = l1_p2.X / len;

            double d = l2_p1.X * dx + l2_p1.Y * dy;
            l2_p1.Y = l2_p1.Y * dx - l2_p1.X * dy;
            l2_p1.X = d;

            d = l2_p2.X * dx + l2_p2.Y * dy;
            l2_p2.Y = l2_p2.Y * dx - l2_p2.X * dy;
            l2_p2.X = d;

            // Segment 2 must cross Y=0; an endpoint exactly on it counts as the non-negative side.
            if ((l2_p1.Y < 0 && l2_p2.Y < 0) || (l2_p1.Y >= 0 && l2_p2.Y >= 0))
                return false;

            // Interpolates where segment 2 meets Y=0. For l1 (0,0)-(10,0) and l2 (4,-2)-(6,2): x =
            // 6 + (4-6)*2/(2+2) = 5, giving intersection (5,0).
            double x = l2_p2.X + (l2_p1.X - l2_p2.X) * l2_p2.Y / (l2_p2.Y - l2_p1.Y);

            if (x < 0 || x > len)
                return false;

            // l1_p1 was never modified, so it still holds the original origin for mapping back.
            intersection.X = l1_p1.X + x * dx;
            intersection.Y = l1_p1.Y + x * dy;

            return true;
        }

        /// <summary>
        /// Returns true iff the line segment between the two points 
        /// intersects with the rectangle specified in any way.
        /// </summary>
        /// <param name="point1">First point of the line to test.</param>
        /// <param name="point2">Second point of the line to test.</param>
        /// <param name="rect">Rectangle to test.</param>
        /// <returns>True if intersects; false otherwise.</returns>
        public static bool IsLineSegmentIntersectWithRect(Point point1, Point point2, Rect rect)
        {
            // An endpoint inside the rectangle is already a hit.
            if (rect.Contains(point1) || rect.Contains(point2))
                return true;

            // A segment with both ends outside that passes through the interior splits the
            // corners, so it crosses at least one diagonal.
            Point p;
            if (LineSegmentsIntersect(rect.TopLeft, rect.BottomRight, point1, point2, out p))
                return true;

            if (LineSegmentsIntersect(rect.TopRight, rect.BottomLeft, point1, point2, out p))
                return true;

            return false;
        }

        /// <summary>
        /// Chooses in AddPolygon whether each corner gets a straight cut or a circular arc.
        /// </summary>
        private enum CornerStyle
        {
            Rounded = 0,
            Chamfered = 1,
        }
    }
}
