/*
 * Walks a GraphicsPath by distance, one subpath at a time, and reports the point and unit tangent
 * reached; static helpers offset, translate, measure and split paths. The constructor loads the
 * first subpath, flattens a working copy into a polyline and marks the crawler as not started.
 * MoveNext then advances a fractional vertex index along that polyline and, when the polyline is
 * used up, pulls the next subpath from the iterator. CurrentPoint and CurrentTangent change only
 * through MoveNext. The caller keeps ownership of the path passed in.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace MineTro.Utils.Drawing.Drawing2D
{
    /// <summary>
    /// 對graphics path 進行遍歷
    /// <example>
    /// This sample shows how to draw a TextPath running along a path
    /// 
    /// <code>
    /// using (PathCrawler c = new PathCrawler(DoughnutPath))
    ///   using (GraphicsPath p = new GraphicsPath())
    ///   {
    ///     String text = "SAMPLE TEXT";
    ///     StringFormat format = new StringFormat(StringFormatFlags.DirectionInvariant);
    ///     int i = -1, j = 0;
    ///     for (; j != text.Length; ++j)
    ///     {
    ///       c.MoveNext(((Font)font.Tag).Size);
    ///       CharacterRange[] cr = { new CharacterRange(j, 1) };
    ///       format.SetMeasurableCharacterRanges(cr);
    ///       p.AddString(text.Substring(j, 1), font.FontFamily, (int)font.Style, font.Font.Size, c.CurrentPoint, format);
    ///       if (i == -1)
    ///       {
    ///         SizeF a = c.CurrentTangent;
    ///         i = (int)(360 * Math.Atan2(a.Width, -a.Height) / Math.PI);
    ///       }
    ///     }
    ///     PointF m = p.GetBounds().Location;
    ///     using (Matrix n = new Matrix()) n.RotateAt(i, m); p.Transform(n);
    ///     this.canvas.Graphics.FillPath(new SolidBrush(Color.Black), p);
    ///   }
    /// </code>
    /// </example>
    /// </summary>
    public sealed class PathCrawler : IDisposable, ICloneable
    {
        /// <summary>
        /// Caller-owned and never disposed here; Displacement compares it by reference to check
        /// that two crawlers walk the same path.
        /// </summary>
        private GraphicsPath mPath;

        private GraphicsPath mPath2;
        private GraphicsPathIterator mIterator;
        /// <summary>
        /// Holds the value NextSubpath last returned; MoveNext stops loading subpaths once it is 0,
        /// and Clone replays a fresh iterator to the same subpath.
        /// </summary>
        private int mSubpath;
        private int mSubpathsRead;

        private PointF[] mPolyline;
        /// <summary>
        /// Position as a fractional index into mPolyline: 2.25 is a quarter of the way from vertex
        /// 2 to vertex 3, and -1 means no move has been made on this subpath yet.
        /// </summary>
        private float mStart = -1;
        private PointF mPoint;
        /// <summary>
        /// Unit length, except on a zero-length segment, where Normalise leaves it zero.
        /// </summary>
        private SizeF mTangent;

        #region []

        public PathCrawler(GraphicsPath path)
        {
            mPath = path;
            mPath2 = new GraphicsPath();
            mIterator = new GraphicsPathIterator(path);
            bool closed;
            mSubpath = mIterator.NextSubpath(mPath2, out closed);
            mSubpathsRead = 1;
            mStart = -1;
            mPath2.Flatten();
            mPolyline = mPath2.PathPoints;
        }

        public void Dispose()
        {
            mIterator.Dispose();
            mPath2.Dispose();
            mPolyline = null;
        }

        object ICloneable.Clone() { return Clone(); }

        public PathCrawler Clone()
        {
            // MemberwiseClone shares mPath, the position and the mPolyline array, which is only
            // ever replaced and never written into. The iterator and working path get fresh
            // objects, so the two crawlers advance independently.
            PathCrawler result = (PathCrawler)MemberwiseClone();
            result.mPath2 = new GraphicsPath();
            result.mIterator = new GraphicsPathIterator(mPath);
            bool closed;
            for (int i = 0; i < mSubpathsRead; ++i)
                result.mSubpath = result.mIterator.NextSubpath(result.mPath2, out closed);

            return result;
        }

        #endregion

        #region Utilities

        public static GraphicsPath GetFirstPath(GraphicsPath gp)
        {
            if (gp == null) return null;
            using (GraphicsPathIterator it = new GraphicsPathIterator(gp))
            {
                // With a single subpath the argument itself is returned, so the caller must not
                // dispose both; otherwise a new path holding only the first subpath is returned.
                if (it.SubpathCount == 1) 
                    return gp;
                bool closed;
                GraphicsPath path = new GraphicsPath();
                it.NextSubpath(path, out closed);
                return path;
                
            }
        }

        //中心差分法 Numerical differentiation (Central Difference) http://en.wikipedia.org/wiki/Numerical_differentiation
        public static GraphicsPath Offset(GraphicsPath path, float offset)
        {
            // get the flattened path
            byte[] types;
            // Index i of points and tangents describes the same vertex: the flattened original and
            // its shifted copy.
            PointF[] points, tangents;
            Offset(path, offset, out types, out points, out tangents);
            // filter duplication between consecutive segments
            List<PointF> resultPoints = new List<PointF>(points.Length);
            List<byte> resultTypes = new List<byte>(points.Length);
            PointF lastPoint = default(PointF), lastTangent = default(PointF);
            for (int i = 0; ; ++i)
            {
                if (i != points.Length)
                {
                    // The low three bits hold the point type; a start point is always kept and
                    // becomes the base for the next comparison.
                    if ((types[i] & 7) == (int)PathPointType.Start)
                    {
                        resultPoints.Add(lastTangent = tangents[i]);
                        resultTypes.Add(types[i]);
                        lastPoint = points[i];
                    }
                    else
                    {
                        PointF tangent = tangents[i], point = points[i];
                        SizeF v = new SizeF(point.X - lastPoint.X, point.Y - lastPoint.Y), t = new SizeF(tangent.X - lastTangent.X, tangent.Y - lastTangent.Y);
                        float dot = v.Width * t.Width + v.Height * t.Height;
                        // A non-positive dot product means the offset step runs against, across or
                        // not at all along the original step, as where the offset folds over
                        // itself inside a tight bend; such points are dropped. Example: original
                        // step (1,0) with offset step (-0.5,0) gives -0.5. lastPoint and
                        // lastTangent stay at the last kept vertex, so the next test spans the
                        // gap.
                        if (dot <= 0)
                        {
                            // A dropped final vertex still replaces the last kept one, so the
                            // outline ends at the final position and carries its type flags.
                            if (i == points.Length - 1)
                            {
                                // the last segment meet the very first one, change their directions
                                int last = resultPoints.Count - 1;
                                resultPoints[last] = tangents[i];
                                resultTypes[last] = types[i];
                            }
                        }
                        else
                        {
                            resultPoints.Add(tangent);
                            resultTypes.Add(types[i]);
                            lastTangent = tangent;
                            lastPoint = point;
                        }
                    }
                }
                else break;
            }
            return new GraphicsPath(resultPoints.ToArray(), resultTypes.ToArray());
        }

        private static void Offset(GraphicsPath path, float offset, out byte[] types, out PointF[] points, out PointF[] tangents)
        {
            // Works on a clone so the caller's path is not flattened.
            GraphicsPath flattened = (GraphicsPath)path.Clone();
            flattened.Flatten();
            points = flattened.PathPoints;
            types = flattened.PathTypes;
            flattened.Dispose();
            // With no points or a zero offset, the shifted points are the flattened points
            // themselves, the same array.
            if (points.Length == 0 || offset == 0)
            {
                tangents = points;
                return;
            }
            SizeF[] normals = new SizeF[points.Length];
            SizeF normal = new SizeF();
            // Interior vertices use a central difference: the chord between both neighbours,
            // turned 90 degrees by (w,h) to (-h,w). Normalise sets its length to offset, so the
            // sign of offset picks the side.
            for (int r = 1; r < points.Length - 1; r++)
            {
                normal = Geometry.Displacement(points[r - 1], points[r + 1]);
                normal = new SizeF(-normal.Height, normal.Width);
                normals[r] = Normalise(normal, offset);
            }
            // The two end vertices have one neighbour and use a one-sided difference instead.
            normal = Geometry.Displacement(points[0], points[1]);
            normal = new SizeF(-normal.Height, normal.Width);
            normals[0] = Normalise(normal, offset);
            normal = Geometry.Displacement(points[points.Length - 2], points[points.Length - 1]);
            normal = new SizeF(-normal.Height, normal.Width);
            normals[points.Length - 1] = Normalise(normal, offset);
            SizeF last = SizeF.Empty;
            for (int t = 0, v, x; t < normals.Length; t++)
            {
                // Zero normals come from coincident neighbours. Each takes the previous non-zero
                // normal, or for a leading run the first non-zero one after it; t = v skips the
                // filled run, and the increment passes normals[v], which already equals last.
                if (normals[t].IsEmpty) // Pad the empty tangents
                {
                    if (last.IsEmpty)
                    {
                        // find the first non-empty tangent
                        for (v = t + 1; v < normals.Length; ++v)
                            if (!normals[v].IsEmpty)
                            {
                                last = normals[v];
                                normals[t] = last;
                                break;
                            }
                        // copy the tangent backwards
                        for (x = t; x < v; ++x)
                            normals[x] = last;
                        t = v;
                    }
                    else
                        normals[t] = last;
                }
                else
                    last = normals[t];
            }
            tangents = new PointF[points.Length];
            for (int y = 0; y < points.Length; y++)
                tangents[y] = points[y] + normals[y];
        }

        public static GraphicsPath MoveTo(GraphicsPath path, PointF origin)
        {
            // PathPoints and PathTypes return copies, so the input path is left unchanged. Every
            // point moves by the vector from the first point to origin, which keeps the shape and
            // puts the first point on origin.
            PointF[] points = path.PathPoints;
            byte[] types = path.PathTypes;
            if (points.Length != 0)
            {
                SizeF offset = new SizeF(origin.X - points[0].X, origin.Y - points[0].Y);
                for (int i = 0; i < points.Length; ++i)
                    points[i] += offset;
            }
            return new GraphicsPath(points, types);
        }

        /// <summary>
        /// Measures the whole path given to the constructor, not only the current subpath.
        /// </summary>
        public float Width { get { return GetWidth(mPath); } }

        public static float GetWidth(GraphicsPath path)
        {
            // Null gives -1. Otherwise the result is the sum of straight distances between every
            // pair of consecutive flattened points.
            if (path == null) return -1f;
            GraphicsPath path2 = (GraphicsPath)path.Clone();
            double length = 0;
            path2.Flatten();
            PointF[] ps = path2.PathPoints;
            path2.Dispose();
            for (int i = 0; i < ps.Length - 1; i++)
            {
                SizeF s = new SizeF(ps[i + 1].X - ps[i].X, ps[i + 1].Y - ps[i].Y);
                length += Math.Sqrt(s.Width * s.Width + s.Height * s.Height);
            }
            return (float)length;
        }


        /// <summary>
        /// Both crawlers must walk the same GraphicsPath instance. The vector runs to the other
        /// crawler's point when it is on the same subpath and not behind; otherwise it runs to the
        /// last vertex of this crawler's current polyline.
        /// </summary>
        public SizeF Displacement(PathCrawler crawler2)
        {
            if (crawler2 == null) throw new ArgumentNullException();
            if (crawler2.mPath != mPath) throw new ArgumentNullException();
            PointF p1 = CurrentPoint;
            PointF p2 = default(PointF);
            int subpath1 = mSubpath;
            int subpath2 = crawler2.mSubpath;
            if (subpath1 == subpath2)
            {
                if (crawler2.mStart < mStart)
                    p2 = mPolyline[mPolyline.Length - 1];
                else
                    p2 = crawler2.CurrentPoint;
            }
            else
                p2 = mPolyline[mPolyline.Length - 1];
            return new SizeF(p2.X - p1.X, p2.Y - p1.Y);
        }

        public PointF CurrentPoint { get { return mPoint; } }
        public SizeF CurrentTangent { get { return mTangent; } }
        /// <summary>
        /// The tangent turned 90 degrees, so it is also unit length.
        /// </summary>
        public SizeF CurrentNormal { get { SizeF r = CurrentTangent; return new SizeF(-r.Height, r.Width); } }
        #endregion

        public bool MoveNext(float displacement)
        {
            // Returns false only when every remaining subpath is used up. Distance left at the end
            // of one subpath is not carried over: a freshly loaded subpath has mStart -1, so the
            // next DoMoveNext lands on its first point.
            if (DoMoveNext(displacement)) return true;
            // need move to next subpath
            while (mSubpath != 0)
            {
                bool closed;
                mSubpath = mIterator.NextSubpath(mPath2, out closed);
                ++mSubpathsRead;
                if (mSubpath == 0) break;
                // Resetting to -1 makes the following DoMoveNext place the crawler at vertex 0 of
                // the new polyline.
                mStart = -1;
                mPath2.Flatten();
                mPolyline = mPath2.PathPoints;

                if (DoMoveNext(displacement)) return true;
            }
            return false;
        }

        private bool DoMoveNext(float displacement)
        {
            float start = mStart, end = 0;
            // The first move on a subpath ignores displacement and lands exactly on the first
            // vertex.
            if (start < end)
            {
                mStart = 0;
                mPoint = mPolyline[0];
                mTangent = Normalise(GetTangent(0), 1);
                return true;
            }
            // A zero or negative distance only recomputes point and tangent at the current
            // position.
            if (displacement <= 0)
            {
                mPoint = GetPoint(mStart);
                mTangent = Normalise(GetTangent(mStart), 1);
                return true;
            }
            while (displacement > 0 && mStart <= mPolyline.Length - 1)
            {
                int cursor = (int)mStart;
                float length = GetArcLength(mStart, cursor + 1);
                // Coincident vertices give zero length; skipping to the next vertex avoids
                // dividing by zero below.
                if (length == 0) { mStart = cursor + 1; continue; }
                else if (length >= displacement)
                {
                    // factor is the unwalked share of the segment. Example: at mStart 2.5 on a
                    // segment 10 long, 5 remain; moving 2 adds 2 / 5 * 0.5 = 0.2, giving 2.7,
                    // which is 7 of 10 along.
                    float factor = cursor + 1 - mStart;
                    mStart += displacement / length * factor;
                    mPoint = GetPoint(mStart);
                    mTangent = Normalise(GetTangent(mStart), 1);
                    return true;
                }
                else
                {
                    // The rest of this segment is shorter than the move, so it is consumed and the
                    // walk continues from the next vertex.
                    mStart = cursor + 1;
                    displacement -= length;
                }
            }
            // At the last vertex GetPoint clamps both ends, the length is 0, mStart becomes
            // Length, and the loop ends here.
            return false;
        }

        private float GetArcLength(float from, float to)
        {
            // A straight distance, which equals the arc length because callers pass positions
            // within one segment.
            PointF p0 = GetPoint(from);
            PointF p1 = GetPoint(to);
            p1.X -= p0.X;
            p1.Y -= p0.Y;
            return (float)Math.Sqrt(p1.X * p1.X + p1.Y * p1.Y);
        }

        private SizeF GetTangent(float x)
        {
            // Positions at or past the last vertex use the final segment; at least two vertices
            // are needed.
            if (x >= mPolyline.Length - 1)
                x = mPolyline.Length - 2;
            int index = (int)x;
            PointF p0 = mPolyline[index];
            PointF p1 = mPolyline[index + 1];
            return new SizeF(p1.X - p0.X, p1.Y - p0.Y);
        }

        public static SizeF Normalise(SizeF s, float length)
        {
            // Scales s to the given length, and a negative length reverses it. A zero vector comes
            // back unchanged, so degenerate segments give a zero tangent instead of NaN.
            float l = s.Width * s.Width + s.Height * s.Height;
            if (l == 0)	// we've to check if the path is constiued by a set of identical points
                return s;
            float d = (float)Math.Sqrt(l);
            return new SizeF(s.Width * length / d, s.Height * length / d);
        }

        private PointF GetPoint(float x)
        {
            // Positions past the end clamp to the last vertex.
            if (x >= mPolyline.Length - 1) x = mPolyline.Length - 1;
            PointF p0 = mPolyline[(int)x];
            if (x == (int)x) return p0;
            SizeF tangent = GetTangent(x);
            // Linear interpolation: x 2.25 gives vertex 2 plus a quarter of the step to vertex 3.
            float r = x - (int)x;
            return new PointF(p0.X + r * tangent.Width, p0.Y + r * tangent.Height);
        }
    }
}
