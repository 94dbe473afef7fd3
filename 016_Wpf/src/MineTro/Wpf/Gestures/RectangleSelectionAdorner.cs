using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace MineTro.Wpf.Gestures
{
    /// <summary>
    /// Draws the selection rectangle of a <see cref="RectangleSelection"/> over its target.
    /// </summary>
    public class RectangleSelectionAdorner : Adorner
    {
        private static readonly Brush Fill = new SolidColorBrush(Color.FromArgb(0x30, 0x33, 0x99, 0xFF));
        private static readonly Pen Outline = new Pen(new SolidColorBrush(Color.FromRgb(0x33, 0x99, 0xFF)), 1);

        private Rect bounds = Rect.Empty;

        public RectangleSelectionAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        /// <summary>
        /// The selected area in the target's coordinates.
        /// </summary>
        public Rect Bounds
        {
            get { return bounds; }
            set
            {
                bounds = value;
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!bounds.IsEmpty)
                drawingContext.DrawRectangle(Fill, Outline, bounds);
        }
    }
}
