/*
 * Draws a sample of a link line's arrow style: a horizontal black line across the middle of the
 * element and, when the style is Arrow, a filled triangular head at its right end. The style, head
 * width and head length are dependency properties marked AffectsRender, so changing any of them
 * makes WPF call OnRender again. No other state is kept between renders.
 */
using System.Windows;
using System.Windows.Media;
using MineTro.Data;

namespace MineTro.GUI.EnumRenderers
{
    public class LinkLineArrowStyleRenderer : FrameworkElement
    {
        public LinkLineArrowStyleRenderer()
        {
        }

        /// <summary>
        /// Defaults to None, so a new renderer draws only the plain line.
        /// </summary>
        public static readonly DependencyProperty LinkLineArrowStyleProperty =
            DependencyProperty.Register("LinkLineArrowStyle",
                                        typeof(LinkLineArrowStyle),
                                        typeof(LinkLineArrowStyleRenderer),
                                        new FrameworkPropertyMetadata(LinkLineArrowStyle.None,
                                                                      FrameworkPropertyMetadataOptions.AffectsRender));

        public LinkLineArrowStyle LinkLineArrowStyle
        {
            get { return (LinkLineArrowStyle) GetValue(LinkLineArrowStyleProperty); }
            set { SetValue(LinkLineArrowStyleProperty, value); }
        }

        /// <summary>
        /// Full height of the arrow head across the line; half is drawn above the line and half
        /// below. Defaults to 10.
        /// </summary>
        public static readonly DependencyProperty ArrowWidthProperty =
            DependencyProperty.Register("ArrowWidth",
                                        typeof(double),
                                        typeof(LinkLineArrowStyleRenderer),
                                        new FrameworkPropertyMetadata(10.0,
                                                                      FrameworkPropertyMetadataOptions.AffectsRender));

        public double ArrowWidth
        {
            get { return (double)GetValue(ArrowWidthProperty); }
            set { SetValue(ArrowWidthProperty, value); }
        }

        /// <summary>
        /// Distance along the line from the tip back to the base of the head. Defaults to 15.
        /// </summary>
        public static readonly DependencyProperty ArrowLengthProperty =
            DependencyProperty.Register("ArrowLength",
                                        typeof(double),
                                        typeof(LinkLineArrowStyleRenderer),
                                        new FrameworkPropertyMetadata(15.0,
                                                                      FrameworkPropertyMetadataOptions.AffectsRender));

        public double ArrowLength
        {
            get { return (double)GetValue(ArrowLengthProperty); }
            set { SetValue(ArrowLengthProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // The line sits at half the render height and spans the full width, e.g. a 100x20
            // element gives a line from (0,10) to (100,10).
            Point a = new Point(0, RenderSize.Height / 2);
            Point b = new Point(RenderSize.Width, a.Y);
            // The same 2-unit pen also outlines the arrow head, so the head is drawn slightly
            // larger than ArrowWidth by ArrowLength.
            Pen p = new Pen(Brushes.Black, 2);
            dc.DrawLine(p, a, b);
            // Only Arrow adds anything; None and any other value leave just the line.
            switch (LinkLineArrowStyle)
            {
                case LinkLineArrowStyle.Arrow:
                    dc.DrawGeometry(Brushes.Black, p,
                        new PathGeometry()
                        {
                            Figures =
                                new PathFigureCollection()
                                {
                                    new PathFigure()
                                    {
                                        // The tip is the line's right end and the closed figure
                                        // returns from the two base corners, e.g. with default
                                        // sizes and b=(100,10) the triangle is (100,10), (85,5),
                                        // (85,15).
                                        StartPoint = b,
                                        IsClosed = true,
                                        Segments = new PathSegmentCollection(
                                            new[]{
                                                new LineSegment(
                                                    new Point(b.X-ArrowLength, b.Y-ArrowWidth/2), 
                                                        true),
                                                new LineSegment(
                                                    new Point(b.X-ArrowLength, b.Y+ArrowWidth/2), 
                                                        true)
                                            }
                                        )
                                    }
                                }
                        }
                    );
                    break;
            }
        }
    }
}
