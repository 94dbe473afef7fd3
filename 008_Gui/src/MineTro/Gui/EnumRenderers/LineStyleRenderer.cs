using System.Windows;
using MineTro.Data;
using System.Windows.Media;

namespace MineTro.GUI.EnumRenderers
{
    public class LineStyleRenderer : FrameworkElement
    {
        public LineStyleRenderer()
        {
        }
        static public readonly DependencyProperty LineStyleProperty = DependencyProperty.Register("LineStyle", typeof(LineStyle), typeof(LineStyleRenderer), new FrameworkPropertyMetadata(LineStyle.Solid, FrameworkPropertyMetadataOptions.AffectsRender));
        public LineStyle LineStyle
        {
            get { return (LineStyle)GetValue(LineStyleProperty); }
            set { SetValue(LineStyleProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            System.Windows.Media.DashStyle ds = null;
            // With None or Default there is no dash pattern to show, so the element stays blank.
            if (LineStyle == LineStyle.None || LineStyle == LineStyle.Default)
            {
                return;
            }
            ds = new System.Windows.Media.DashStyle(DashStyleToDashArrayConverter.GetValue(LineStyle), 0);
            // For a render size of 100x20 the line runs from (0,10) to (100,10).
            Point p1 = new Point(0, this.RenderSize.Height / 2);
            Point p2 = new Point(this.RenderSize.Width, p1.Y);
            Pen p = new Pen(Brushes.Black, 2);
            p.DashStyle = ds;
            dc.DrawLine(p, p1, p2);
        }

    }
}
