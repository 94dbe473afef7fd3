using System.Windows;
using System.Windows.Media;
using MineTro.Data;

namespace MineTro.Gui.Controls
{
    /// <summary>
    /// The marker of one colour stop under the gradient bar: a small tab filled with the stop's
    /// colour, outlined darker while it is the selected stop.
    /// </summary>
    public class GradientStopMark : FrameworkElement
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(GradientStopMark),
            new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(GradientStopMark),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// The colour stop of the gradient this mark stands for.
        /// </summary>
        public ColorStop Data { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double w = ActualWidth, h = ActualHeight, tip = w / 2;
            var outline = new StreamGeometry();
            using (var context = outline.Open())
            {
                context.BeginFigure(new Point(w / 2, 0), true, true);
                context.PolyLineTo(new[] { new Point(w, tip), new Point(w, h), new Point(0, h), new Point(0, tip) }, true, true);
            }
            outline.Freeze();
            var pen = new Pen(IsSelected ? Brushes.Black : Brushes.Gray, IsSelected ? 2 : 1);
            drawingContext.DrawGeometry(new SolidColorBrush(Color), pen, outline);
        }
    }
}
