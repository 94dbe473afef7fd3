/*
 * Decorator whose desired size is its child's desired size scaled by WidthRatio and HeightRatio,
 * both defaulting to 1. The child is measured against the full constraint. At arrange time the
 * child gets the whole final rectangle from the top-left corner, regardless of the ratios.
 */
using System.Windows;
using System.Windows.Controls;

namespace MineTro.Wpf.Controls {
    public class SizeRatioDecorator : Decorator {
        /// <summary>
        /// Both ratio callbacks invalidate measure, so a new ratio takes effect on the next layout
        /// pass.
        /// </summary>
        public static readonly DependencyProperty HeightRatioProperty = DependencyProperty.Register(
            "HeightRatio", typeof (double), typeof (SizeRatioDecorator), new PropertyMetadata(1.0, (a, b) => {
                var d = (SizeRatioDecorator) a;
                d.InvalidateMeasure();
            })
            );

        public static readonly DependencyProperty WidthRatioProperty = DependencyProperty.Register(
            "WidthRatio", typeof (double), typeof (SizeRatioDecorator), new PropertyMetadata(1.0, (a, b) => {
                var d = (SizeRatioDecorator) a;
                d.InvalidateMeasure();
            })
            );

        public double HeightRatio {
            get { return (double) GetValue(HeightRatioProperty); }
            set { SetValue(HeightRatioProperty, value); }
        }

        public double WidthRatio {
            get { return (double) GetValue(WidthRatioProperty); }
            set { SetValue(WidthRatioProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint) {
            Child.Measure(constraint);
            // For example, a child wanting 100×40 with WidthRatio 2 and HeightRatio 0.5 reports
            // 200×20.
            return new Size(Child.DesiredSize.Width*WidthRatio, Child.DesiredSize.Height*HeightRatio);
        }

        protected override Size ArrangeOverride(Size arrangeSize) {
            var pt = new Point(0, 0);
            Child.Arrange(new Rect(pt, arrangeSize));
            return arrangeSize;
        }
    }
}
