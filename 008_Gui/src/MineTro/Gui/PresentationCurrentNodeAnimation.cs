/*
 * Draws a red triangle pointing down at the current presentation topic and makes it pulse by
 * changing its opacity on every paint. Bounds places a 15 by 30 box centred above the topic's text
 * area, and Paint fills the triangle inside the lower part of that box. NeedRepaint keeps frames
 * coming while a topic is set, and the alpha and direction fields carry the pulse from one frame
 * to the next.
 */
using System.Drawing;
using PowerGui.Controls;
using MineTro.Data;
using MineTro.Utils;

namespace MineTro.GUI
{
    class PresentationCurrentNodeAnimation : Animation
    {
        #region Construction

        #endregion Construction

        #region Members
        NMMapBranch _currentNode;

        #endregion Members

        #region Properties

        public virtual NMMapBranch CurrentNode
        {
            get
            {
                return _currentNode;
            }
            set
            {
                if (_currentNode == value)
                    return;
                _currentNode = value;
            }
        }

        /// <summary>
        /// Also sets the outline opacity in Paint, so fill and outline fade together.
        /// </summary>
        int alpha = 250;

        int direction = -8;

        private Color GetFillColor()
        {
            // Starting at 250 with a step of -8, alpha falls 242, 234, and so on down to 146.
            // There the step flips to +8 and alpha climbs back to exactly 250, where it flips
            // again, so alpha stays between 146 and 250.
            alpha += direction;
            if (alpha <= 150)
                direction *= -1;
            else if (alpha >= 250)
                direction *= -1;
            return Color.FromArgb( alpha,Color.Red);
        }

        public override void Paint(System.Drawing.Graphics g, System.Drawing.Rectangle clip)
        {
            // Each paint advances the pulse by one step, so the pulse speed follows the repaint
            // rate.
            using (var brush = new System.Drawing.SolidBrush(GetFillColor()))
            {
                using (var path = new System.Drawing.Drawing2D.GraphicsPath())
                {
                    // For the 15 by 30 box, this strip covers the full width from 15 to 25 units
                    // below the box's top, which gives a triangle 15 wide and 10 tall.
                    System.Drawing.RectangleF aboveRectangle = new System.Drawing.RectangleF(
                        Bounds.Left, Bounds.Top + (Bounds.Height / 2), Bounds.Width, Bounds.Height / 3);

                    path.StartFigure();
                    path.AddPolygon(new System.Drawing.PointF[]{
                new System.Drawing.PointF(Geometry.Middle(aboveRectangle).X,aboveRectangle.Bottom),
                new System.Drawing.PointF(aboveRectangle.X,aboveRectangle.Top),
                new System.Drawing.PointF(aboveRectangle.X + aboveRectangle.Width,aboveRectangle.Top)
                });
                    path.CloseAllFigures();

                    g.FillPath(brush, path);
                    using (System.Drawing.Pen pen = new System.Drawing.Pen(Color.FromArgb(alpha, Color.Black)))
                    {
                        g.DrawPath(pen, path);
                    }
                }

            }
        }

        public override System.Drawing.RectangleF Bounds
        {
            get
            {
                if (CurrentNode == null)
                    return System.Drawing.RectangleF.Empty;
                float height = 30;
                float width = 15;
                // Because the gap is negative, the box runs from 25 units above the text area's
                // top to 5 units below it. The triangle's tip therefore lands exactly on that top
                // edge.
                float spaceBetweenAbove = -5;
                System.Drawing.RectangleF currentNodeLayoutBounds = CurrentNode.EnclosedTextArea.Bounds;

                System.Drawing.PointF currentNodeMiddle = Geometry.Middle(currentNodeLayoutBounds);
                System.Drawing.PointF spaceMiddle = new System.Drawing.PointF(currentNodeMiddle.X,
                    currentNodeLayoutBounds.Top - height - spaceBetweenAbove);
                return new System.Drawing.RectangleF(
                    new System.Drawing.PointF(spaceMiddle.X - width / 2, spaceMiddle.Y),
                    new System.Drawing.SizeF(width, height));
            }
        }


        #endregion Properties

        #region NeedRepaint
        public override bool NeedRepaint
        {
            get
            {
                return CurrentNode != null;
            }
        }
        #endregion
    }
}
