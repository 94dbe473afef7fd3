using System.Windows;
using System.Windows.Controls;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// A canvas that also places children relative to its size (<see cref="XRelativeProperty"/>,
    /// 0 to 1 across, the child's <see cref="AnchorPointProperty"/> on that point) or by their
    /// center's offset from its own center (<see cref="XFromCenterProperty"/>). Children with
    /// neither are placed as on a plain canvas.
    /// </summary>
    public class XCanvas : Canvas
    {
        public static readonly DependencyProperty XRelativeProperty = RegisterPosition("XRelative");
        public static readonly DependencyProperty YRelativeProperty = RegisterPosition("YRelative");
        public static readonly DependencyProperty XFromCenterProperty = RegisterPosition("XFromCenter");
        public static readonly DependencyProperty YFromCenterProperty = RegisterPosition("YFromCenter");

        public static readonly DependencyProperty AnchorPointProperty =
            DependencyProperty.RegisterAttached("AnchorPoint", typeof(Point), typeof(XCanvas),
                new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.AffectsParentArrange));

        private static DependencyProperty RegisterPosition(string name)
        {
            return DependencyProperty.RegisterAttached(name, typeof(double), typeof(XCanvas),
                new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsParentArrange));
        }

        public static double GetXRelative(UIElement element) { return (double)element.GetValue(XRelativeProperty); }
        public static void SetXRelative(UIElement element, double value) { element.SetValue(XRelativeProperty, value); }
        public static double GetYRelative(UIElement element) { return (double)element.GetValue(YRelativeProperty); }
        public static void SetYRelative(UIElement element, double value) { element.SetValue(YRelativeProperty, value); }
        public static double GetXFromCenter(UIElement element) { return (double)element.GetValue(XFromCenterProperty); }
        public static void SetXFromCenter(UIElement element, double value) { element.SetValue(XFromCenterProperty, value); }
        public static double GetYFromCenter(UIElement element) { return (double)element.GetValue(YFromCenterProperty); }
        public static void SetYFromCenter(UIElement element, double value) { element.SetValue(YFromCenterProperty, value); }
        public static Point GetAnchorPoint(UIElement element) { return (Point)element.GetValue(AnchorPointProperty); }
        public static void SetAnchorPoint(UIElement element, Point value) { element.SetValue(AnchorPointProperty, value); }

        /// <summary>
        /// The top-left corner of the child on a canvas of the given size.
        /// </summary>
        public static Point GetLocation(UIElement child, Size canvasSize)
        {
            Size size = child.DesiredSize;
            Point anchor = GetAnchorPoint(child);
            return new Point(
                Position(GetXRelative(child), GetXFromCenter(child), GetLeft(child), GetRight(child), canvasSize.Width, size.Width, anchor.X),
                Position(GetYRelative(child), GetYFromCenter(child), GetTop(child), GetBottom(child), canvasSize.Height, size.Height, anchor.Y));
        }

        private static double Position(double relative, double fromCenter, double near, double far, double length, double childLength, double anchor)
        {
            if (!double.IsNaN(relative))
                return relative * length - anchor * childLength;
            if (!double.IsNaN(fromCenter))
                return (length - childLength) / 2 + fromCenter;
            if (!double.IsNaN(near))
                return near;
            return double.IsNaN(far) ? 0 : length - childLength - far;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                if (child != null)
                    child.Arrange(new Rect(GetLocation(child, arrangeSize), child.DesiredSize));
            }
            return arrangeSize;
        }
    }
}
