/*
 * Draws a tree node's expand/collapse handle as a filled triangle. The triangle points right when
 * the node is closed and down when it is open. It is orange while the pointer is over it and dark
 * gray otherwise.
 */
using System;
using PowerGui.Tree;
using System.Drawing;

namespace MineTro.GUI
{
    public class MacTreeHandle : TreeHandle
    {
        public override void Draw(Graphics g, PointF p, bool opened, bool over)
        {
            // The offsets place the triangle's center inside the handle cell, and rounding gives
            // integer points for the polygon.
            int x = (int)Math.Round(p.X + 7);
            int y = (int)Math.Round(p.Y + 8);

            // Open gives a flat top edge at y-3 with its tip at y+6 (pointing down). Closed gives
            // a flat left edge at x-3 with its tip at x+6 (pointing right).
            var point = opened
                ? new[] { new Point(x + 6, y - 3), new Point(x, y + 6), new Point(x - 5, y - 3) }
                : new[] { new Point(x - 3, y - 6), new Point(x + 6, y), new Point(x - 3, y + 5) };
            var brush = over ? Brushes.Orange : Brushes.DarkGray;
            g.FillPolygon(brush, point);
        }
    }
}
