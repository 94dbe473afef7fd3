/*
 * Draws a fixed 70 by 15 preview of a connecting line with a terminator at each end. OnRender asks
 * each provider for a terminator geometry, passing 1, along with the point where the line meets
 * it. The start geometry is turned -90 degrees and placed at the left edge at mid-height, and the
 * end geometry is turned 90 degrees and placed at the right edge. A line is then drawn between the
 * two transformed points. Both properties are registered with AffectsRender, so changing either
 * one redraws the preview.
 */
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using MineTro.Gui.LinkLines;

namespace MineTro.Gui.Controls
{
    public class LineTerminatorGalleryItem : Canvas
    {
        /// <summary>
        /// Preview width, which is also the x offset of the end terminator.
        /// </summary>
        const double MarginWidth = 70;
        const double LineHeight = 15;

        public static DependencyProperty StartTerminatorProperty = DependencyProperty.Register("StartTerminator",
            typeof(ILineTerminatorProvider), typeof(LineTerminatorGalleryItem), new FrameworkPropertyMetadata(default(ILineTerminatorProvider), FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty EndTerminatorProperty = DependencyProperty.Register("EndTerminator",
            typeof(ILineTerminatorProvider), typeof(LineTerminatorGalleryItem), new FrameworkPropertyMetadata(default(ILineTerminatorProvider), FrameworkPropertyMetadataOptions.AffectsRender));

        public ILineTerminatorProvider StartTerminator
        {
            get { return (ILineTerminatorProvider)GetValue(StartTerminatorProperty); }
            set { SetValue(StartTerminatorProperty, value); }
        }
        public ILineTerminatorProvider EndTerminator
        {
            get { return (ILineTerminatorProvider)GetValue(EndTerminatorProperty); }
            set { SetValue(EndTerminatorProperty, value); }
        }
        /// <summary>
        /// Both providers must be non-null; only the geometry they return may be null, and then
        /// that end is skipped but the line is still drawn.
        /// </summary>
        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            Pen pen = new Pen(Brushes.Black, 1);
            TransformGroup transform;
            transform = new TransformGroup();
            // The rotation is added before the translation, so it turns about the origin. Example:
            // a lineStart of (0,5) rotates to (5,0) and then shifts to (5,7.5).
            transform.Children.Add(new RotateTransform(-90));
            transform.Children.Add(new TranslateTransform(0, LineHeight / 2));
            Point lineStart;
            Geometry terminatorGeomety = StartTerminator.CreateTerminator(1, out lineStart);
            if (null != terminatorGeomety)
            {
                terminatorGeomety.Transform = transform;
                dc.DrawGeometry(pen.Brush, pen, terminatorGeomety);
            }
            // The same transform maps the join point, so the line meets the drawn terminator.
            lineStart = transform.Transform(lineStart);
            Point lineEnd;
            terminatorGeomety = EndTerminator.CreateTerminator(1, out lineEnd);
            // A new group is needed because the first one is already attached to the start
            // geometry. Example: a lineEnd of (0,5) rotates to (-5,0) and then shifts to (65,7.5).
            transform = new TransformGroup();
            transform.Children.Add(new RotateTransform(90));
            transform.Children.Add(new TranslateTransform(MarginWidth, LineHeight / 2));
            if (null != terminatorGeomety)
            {
                terminatorGeomety.Transform = transform;
                dc.DrawGeometry(pen.Brush, pen, terminatorGeomety);
            }
            lineEnd = transform.Transform(lineEnd);
            dc.DrawLine(pen, lineStart, lineEnd);
        }

        /// <summary>
        /// The constraint is ignored, so the item always asks for 70 by 15.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(MarginWidth, LineHeight);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            return new Size(MarginWidth, LineHeight);
        }
    }
}
