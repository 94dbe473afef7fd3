using System;
using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.ProjectManager
{
    /// <summary>
    /// Shows how much of a task is done (Value, 0 to 100) as a circle filled like a pie, clockwise
    /// from the top, beside the priority icon of a topic.
    /// </summary>
    public class PercentageCompleteIcon : FrameworkElement
    {
        public const double ICON_HEIGHT = 22;
        public const double ICON_WIDTH = 22;

        private static readonly Brush _fillBrush = new SolidColorBrush(Color.FromRgb(28, 81, 128));
        private static readonly Pen _outlinePen = new Pen(new SolidColorBrush(Color.FromRgb(28, 81, 128)), 1);

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int),
            typeof(PercentageCompleteIcon), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

        static PercentageCompleteIcon()
        {
            _fillBrush.Freeze();
            _outlinePen.Freeze();
        }

        public PercentageCompleteIcon()
        {
            Height = ICON_HEIGHT;
            Width = ICON_WIDTH;
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double radius = Math.Min(ActualWidth, ActualHeight) / 2 - _outlinePen.Thickness;
            if (radius <= 0)
                return;
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            drawingContext.DrawEllipse(Brushes.White, _outlinePen, center, radius, radius);

            double fraction = Math.Max(0, Math.Min(100, Value)) / 100.0;
            if (fraction >= 1)
            {
                drawingContext.DrawEllipse(_fillBrush, null, center, radius, radius);
            }
            else if (fraction > 0)
            {
                double angle = fraction * 2 * Math.PI;
                var end = new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
                var pie = new StreamGeometry();
                using (var context = pie.Open())
                {
                    context.BeginFigure(center, true, true);
                    context.LineTo(new Point(center.X, center.Y - radius), false, false);
                    context.ArcTo(end, new Size(radius, radius), 0, fraction > 0.5, SweepDirection.Clockwise, false, false);
                }
                pie.Freeze();
                drawingContext.DrawGeometry(_fillBrush, null, pie);
            }
        }
    }
}
