/*
 * Scrolls the nearest enclosing ScrollViewer while the target is dragged with the left button near
 * or past the edge of the visible area. Each qualifying mouse move takes the pointer through the
 * target's LayoutTransform. If the pointer lies outside the viewport inflated by a negative
 * Margin, the view scrolls toward it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MineTro.Utils;

namespace MineTro.Wpf.Gestures {
    public class AutoScroll : GestureBase {
        private const double Margin = 20.0;

        ScrollViewer scrollviewer;

        public AutoScroll(FrameworkElement target) : base(target) {
        }

        protected override void Initialize() {
            scrollviewer = _target.FindParent<ScrollViewer>();
            if (scrollviewer == null) throw new ArgumentException("FindParent<ScrollViewer> failed");

            _target.MouseMove += OnMouseMove;
        }

        private void OnMouseMove(object sender, MouseEventArgs e) {
            if(e.LeftButton != MouseButtonState.Pressed || e.RightButton != MouseButtonState.Released) return;
            var pos = _target.LayoutTransform.Transform(e.GetPosition(_target));
            OnMouseMove(pos);
        }

        private void OnMouseMove(Point pos) {
            Rect inner = scrollviewer.Viewport().GetInflated(-Margin);

            if (!inner.Contains(pos)) {
                Point intersection, intersection2;
                if (!WpfGeometry.RectIntersectsLineAt(inner, inner.GetCenter(), pos, out intersection, out intersection2)) return;

                var total = pos - intersection;
                var total2 = pos - intersection2;
                var direct = total.Length < total2.Length ? total : total2;

                // Speed is one hundredth of the overshoot. A pointer 30 units beyond the inner
                // edge scrolls 0.3 units in that direction on each move.
                var distancePerSecond = direct.Length/100.0;

                direct.Normalize();

                var movement = Vector.Multiply(distancePerSecond, direct);
                // A zero overshoot normalizes to NaN, so nothing is scrolled.
                if (Double.IsNaN(movement.X) || Double.IsNaN(movement.Y)) return;

                scrollviewer.ScrollBy(movement);
            }
        }
    }
}
