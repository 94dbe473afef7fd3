/*
 * Holds a fixed pair of points and derives its geometry from them. The vector from start to end is
 * computed once in the constructor, and Length reads from it. The perpendicular line is built on
 * first request and cached. Caching is valid because the points have private setters and never
 * change after construction.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;

namespace MineTro.Utils
{
    /// <summary>
    /// Represents a 2D line connecting two points in 2D space.
    /// </summary>
    [DebuggerDisplay("Start={StartPoint}, End={EndPoint}, Length={Length}")]
    public class Line2D
    {
        private Vector vector;

        private Line2D perpendicular;

        public Line2D(Point startPoint, Point endPoint)
        {
            this.StartPoint = startPoint;
            this.EndPoint = endPoint;

            // End minus start, so a line from (1,1) to (4,5) gives the vector (3,4) and a Length
            // of 5.
            this.vector = (endPoint - startPoint);
        }

        /// <summary>
        /// Gets the start point of this line.
        /// </summary>
        public Point StartPoint { get; private set; }

        /// <summary>
        /// Gets the end point of this line.
        /// </summary>
        public Point EndPoint { get; private set; }

        /// <summary>
        /// Gets the vector representing this line.
        /// </summary>
        public Vector Vector
        {
            get
            {
                return vector;
            }
        }

        /// <summary>
        /// Gets the length of this line.
        /// </summary>
        public double Length
        {
            get
            {
                return this.vector.Length;
            }
        }

        /// <summary>
        /// Gets a line perpendicular to this line.
        /// </summary>
        public Line2D Perpendicular
        {
            get
            {
                if (perpendicular == null)
                {
                    // The perpendicular shares this line's start point; its end is that start
                    // shifted by the perpendicular of this line's vector.
                    perpendicular = new Line2D(StartPoint, this.StartPoint + this.vector.GetPerpendicular());
                }
                return perpendicular;
            }
        }

        public IEnumerable<Point> Points
        {
            get
            {
                // A new two-element array, start then end, is returned on each call, so changing
                // it leaves this line's points untouched.
                return new[] { this.StartPoint, this.EndPoint };
            }
        }
    }
}
