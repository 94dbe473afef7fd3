/*
 * Maps a rotation angle in degrees onto one of four layout directions and fixes several things for
 * that direction: where children originate, where they are anchored, whether they stack
 * horizontally, which way they grow, and the angle re-expressed relative to that direction.
 * Everything is computed once in the constructor, and every setter is private except
 * ChildrenOrigin's, which is internal.
 */
using System;
using System.Windows;

namespace MineTro.Data
{
    public class AxisLayoutSettings
    {
        /// <summary>
        /// Computes the layout settings for children when the given
        /// axis orientation is given.
        /// </summary>
        /// <param name="angle">Widget rotation angle in degrees</param>
        public AxisLayoutSettings(double angle)
        {
            // Ranges: (45,135) gives Down, [135,225) gives Left, [225,315] gives Up, and anything
            // else gives Right, including 0–45, 315–360 and values outside 0–360; 45 itself falls
            // to Right and 135 to Left.
            if (angle > 45 && angle < 135)
            {
                ChildrenOrigin = new Point(0.5, 1.0);
                AnchorPoint = new Point(0.5, 0);
                GrowsLeftToRight = false;
                IsHorizontal = true;
                Orientation = LayoutOrientation.Down;
                // For example, 90 becomes 270 here, and the final step turns that into 360 − 270 =
                // 90.
                angle += 180;
            }
            else if (angle >= 135 && angle < 225)
            {
                ChildrenOrigin = new Point(0, 0.5);
                AnchorPoint = new Point(1, 0.5);
                GrowsLeftToRight = false;
                IsHorizontal = false;
                Orientation = LayoutOrientation.Left;
                // For example, 200 becomes 20 and then 340; 180 becomes 360 and then 0.
                if (angle > 180)
                    angle -= 180;
                else if (angle <= 180)
                    angle += 180;
            }
            else if (angle >= 225 && angle <= 315)
            {
                ChildrenOrigin = new Point(0.5, 0);
                AnchorPoint = new Point(0.5, 1);
                GrowsLeftToRight = true;
                IsHorizontal = true;
                Orientation = LayoutOrientation.Up;
            }
            else
            {
                ChildrenOrigin = new Point(1, 0.5);
                AnchorPoint = new Point(0, 0.5);
                GrowsLeftToRight = true;
                IsHorizontal = false;
                Orientation = LayoutOrientation.Right;
            }

            // Applies to every branch: in the Up branch 270 becomes 90, and in the Right branch 30
            // becomes 330; an input of 0 skips this step and stays 0.
            if (angle != 0) // Adjusting angle to be relative to the new layout direction
                angle = Math.Abs(angle - 360);

            AxisOrientation = angle;
        }

        /// <summary>
        /// Desired angle in degrees
        /// </summary>
        public double AxisOrientation
        {
            get;
            private set;
        }

        public bool IsHorizontal
        {
            get;
            private set;
        }

        public bool GrowsLeftToRight
        {
            get;
            private set;
        }

        public Point ChildrenOrigin
        {
            get;
            internal set;
        }

        public Point AnchorPoint
        {
            get;
            private set;
        }

        public LayoutOrientation Orientation
        {
            get;
            private set;
        }

        public enum LayoutOrientation
        {
            Right,
            Left,
            Up,
            Down,
            None,
        }
    }
}
