/*
 * Draws a round drop-target marker over a map branch while a branch is dragged, and maps a pointer
 * position inside it to a ReparentOperation. The constructor takes a one-time snapshot of the
 * target's centre, its root flag and its side of the root. Paint uses these values to fill the
 * quarter that matches the chosen operation. The static HitTest computes the same centre and
 * square on its own, so the painted quarters match the hit regions when both get the same
 * branchSize. Angles follow screen coordinates, where y grows downward, so positive angles point
 * below the centre.
 */
using System;
using MineTro.Data;
using ReparentOperation = MineTro.GUI.NovaView.ReparentOperation;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PowerGui.Controls;

namespace MineTro.GUI
{
    public class GraftingAnimation : Animation
    {
        /// <summary>
        /// Centre of the target's BranchBounds at construction; later changes to the branch do not
        /// move it.
        /// </summary>
        PointF location;

        /// <summary>
        /// Radius of the drawn marker circle.
        /// </summary>
        float branchSize;

        ReparentOperation operation;

        private bool isRoot;

        private bool isLeftSide;

        bool copy;

        public GraftingAnimation(bool copy, NMMapBranch target, float branchSize, ReparentOperation operation)
        {
            RectangleF bounds = target.BranchBounds;
            this.location =  new PointF(bounds.Location.X + (bounds.Size.Width / 2f),
                                               bounds.Location.Y + (bounds.Size.Height / 2f));

            this.branchSize = branchSize;
            this.operation = operation;
            // Reference comparison with the map's root branch.
            this.isRoot = target == target.Map.Root;
            this.isLeftSide = target.IsLeftOfRoot;
            this.copy = copy;
        }

        public ReparentOperation Operation
        {
            get
            {
                return operation;
            }
        }

        public bool IsRoot
        {
            get
            {
                return isRoot;
            }
        }

        public bool IsLeftSide
        {
            get
            {
                return isLeftSide;
            }
        }

        public float BranchSize
        {
            get
            {
                return branchSize;
            }
        }

        public bool Copy
        {
            get
            {
                return copy;
            }
        }

        public override RectangleF Bounds
        {
            get
            {
                // The reported area is 10% larger than the circle. For example, radius 20 gives a
                // 44 by 44 square centred on location, which leaves a margin around the outline.
                float size = 1.1f * BranchSize;
                return new RectangleF(location.X - size, location.Y - size, 2f * size, 2f * size);
            }
        }

        public override bool NeedRepaint
        {
            get
            {
                // Returns false; nothing Paint draws changes over time.
                return false;
            }
        }

        public override void Paint(Graphics g, Rectangle clip)
        {
            RectangleF bounds = new RectangleF(location.X - BranchSize,
                                              location.Y - BranchSize, 2f * BranchSize, 2f * BranchSize);

            // White at alpha 200 lets the map show faintly through the marker.
            using (Brush bkgr = new SolidBrush(Color.FromArgb(200, Color.White)))
            {
                g.FillEllipse(bkgr, bounds);
            }           

            switch (Operation)
            {
                case ReparentOperation.GraftAsChild:
                    // GDI+ angles run clockwise from the positive x-axis. Start 135 with sweep 90
                    // fills the left quarter, and -45 fills the right quarter, so the child
                    // quarter is on the side facing away from the root.
                    if (isLeftSide)
                    {
                        g.FillPie(Brushes.Red, bounds.X, bounds.Y, bounds.Width, bounds.Height, 135, 90);
                    }
                    else
                    {
                        g.FillPie(Brushes.Red, bounds.X, bounds.Y, bounds.Width, bounds.Height, -45, 90);
                    }
                    break;
                case ReparentOperation.GraftAsBelowSibling:                    
                    // 45 to 135 degrees is the lower quarter, because y grows downward.
                    g.FillPie(Brushes.Red, bounds.X, bounds.Y, bounds.Width, bounds.Height, 45, 90);
                    break;
                case ReparentOperation.GraftAsAboveSibling:                   
                    // -135 to -45 degrees is the upper quarter.
                    g.FillPie(Brushes.Red, bounds.X, bounds.Y, bounds.Width, bounds.Height, -135, 90);
                    break;
                case ReparentOperation.GraftRoot:
                    g.FillEllipse(Brushes.Red, bounds);
                    break;
            }

            g.DrawEllipse(Pens.Black, bounds);

            if (!IsRoot) // no plus sign for root
            {
                Matrix old = g.Transform;
                g.TranslateTransform(location.X, location.Y);
                // Rotating the plus sign by 45 degrees lays its arms along the borders between the
                // four quarters.
                g.RotateTransform(45);
                g.DrawLine(Pens.Black, -BranchSize, 0, BranchSize, 0);
                g.DrawLine(Pens.Black, 0, -BranchSize, 0, BranchSize);
                // The saved transform is restored so later drawing is not translated or rotated.
                g.Transform = old;
            }

            if (Copy)
            {
                // An 8 by 8 box with a plus sign at the lower left marks a copy. It starts 7
                // pixels above the circle's bottom and ends 1 pixel below it.
                RectangleF r = new RectangleF(location.X - BranchSize, location.Y + BranchSize - 7, 8, 8);
                g.FillRectangle(Brushes.White, r);
                g.DrawRectangle(Pens.Black, r.X, r.Y, r.Width, r.Height);
                g.DrawLine(Pens.Black, r.X + 4, r.Y, r.X + 4, r.Y + 8);
                g.DrawLine(Pens.Black, r.X, r.Y + 4, r.X + 8, r.Y + 4);
            }
        }

        /// <summary>
        /// Returns Moving for points outside the marker or in a quarter with no graft meaning. It
        /// does not depend on an existing animation instance.
        /// </summary>
        public static ReparentOperation HitTest(NMMapBranch target, PointF aPoint, float branchSize)
        {
            RectangleF bounds = target.BranchBounds;
            PointF location = new PointF(bounds.Location.X + (bounds.Size.Width / 2f),
                                               bounds.Location.Y + (bounds.Size.Height / 2f));
            float size = branchSize;
            
            bool isRoot = target == target.Map.Root;
            bool graftInLeft = target.IsLeftOfRoot;

            RectangleF cb = new RectangleF(location.X - size, location.Y - size, 2f * size, 2f * size);

            // The test uses the square, so points in its corners that lie outside the circle still
            // get a graft result.
            if (!cb.Contains(aPoint))
            {
                return ReparentOperation.Moving;
            }

            float dx = aPoint.X - location.X;
            float dy = aPoint.Y - location.Y;

            if (isRoot)
            {
                // The root has one target: any point inside it grafts onto the root.
                return ReparentOperation.GraftRoot;
            }
            else
            {
                // Atan2 gives radians from -π to π, converted here to degrees. A point straight
                // above, with dx 0 and dy -10, gives -90 and means AboveSibling. A point straight
                // left, with dx -10 and dy 0, gives 180.
                double angleDeg = 180 * (Math.Atan2(dy, dx) / Math.PI);

                if (angleDeg > -135 && angleDeg < -45)
                {
                    return ReparentOperation.GraftAsAboveSibling;
                }
                else if (angleDeg > 45 && angleDeg < 135)
                {
                    return ReparentOperation.GraftAsBelowSibling;
                }
                else if (graftInLeft && (angleDeg >= 135 || angleDeg <= -135)) 
                {
                    return ReparentOperation.GraftAsChild;
                }
                else if (!graftInLeft && angleDeg >= -45 && angleDeg <= 45)
                {
                    return ReparentOperation.GraftAsChild;
                }
                else
                {
                    // The quarter facing the root gives Moving. For example, on a right-side
                    // branch, 180 degrees lands here.
                    return ReparentOperation.Moving;
                }
            }
        }

        /// <summary>
        /// Nothing to release; Paint disposes the brush it creates.
        /// </summary>
        public override void Dispose()
        {

        }
    }
}
