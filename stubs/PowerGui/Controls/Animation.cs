// Stand-in for PowerGui.Controls (not served by any registry): an animation drawn over a view,
// which the view repaints within Bounds for as long as NeedRepaint is true.
using System.Drawing;

namespace PowerGui.Controls
{
    public abstract class Animation
    {
        public abstract RectangleF Bounds { get; }

        public virtual bool NeedRepaint
        {
            get { return false; }
        }

        public abstract void Paint(Graphics g, Rectangle clip);
    }
}
