// Stand-in for Artefact.Animation (not served by any registry): eases on an element's opacity,
// place, size, scale and rotation.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Artefact.Animation
{
    public static class ArtefactAnimatorExtensions
    {
        public static EaseObject AlphaTo(this UIElement element, double alpha, double duration, Func<double, double> ease = null, double delay = 0)
        {
            return ArtefactAnimator.AddEase(element, UIElement.OpacityProperty, alpha, duration, ease, delay);
        }

        /// <summary>
        /// Fades the element like AlphaTo, and hides it once it has faded to nothing.
        /// </summary>
        public static EaseObject AutoAlphaTo(this UIElement element, double alpha, double duration, Func<double, double> ease = null, double delay = 0)
        {
            element.Visibility = Visibility.Visible;
            return element.AlphaTo(alpha, duration, ease, delay).OnComplete((easeObject, percent) =>
            {
                if (alpha <= 0)
                    element.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// Fades the element like AlphaTo, and collapses it once it has faded to nothing.
        /// </summary>
        public static EaseObject AutoAlphaCollapsedTo(this UIElement element, double alpha, double duration, Func<double, double> ease = null, double delay = 0)
        {
            element.Visibility = Visibility.Visible;
            return element.AlphaTo(alpha, duration, ease, delay).OnComplete((easeObject, percent) =>
            {
                if (alpha <= 0)
                    element.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Moves the element's top-left corner on its canvas.
        /// </summary>
        public static EaseObject SlideTo(this UIElement element, double x, double y, double duration, Func<double, double> ease = null, double delay = 0)
        {
            return ArtefactAnimator.AddEase(element, new object[] { Canvas.LeftProperty, Canvas.TopProperty }, new object[] { x, y }, duration, ease, delay);
        }

        public static EaseObject WidthTo(this FrameworkElement element, double width, double duration, Func<double, double> ease = null, double delay = 0)
        {
            if (double.IsNaN(element.Width))
                element.Width = element.ActualWidth;
            return ArtefactAnimator.AddEase(element, FrameworkElement.WidthProperty, width, duration, ease, delay);
        }

        public static EaseObject ScaleTo(this FrameworkElement element, double scaleX, double scaleY, double duration = 0, Func<double, double> ease = null, double delay = 0)
        {
            return ArtefactAnimator.AddEase(element.GetNormalizedTransform<ScaleTransform>(),
                new object[] { ScaleTransform.ScaleXProperty, ScaleTransform.ScaleYProperty }, new object[] { scaleX, scaleY }, duration, ease, delay);
        }

        public static EaseObject RotateTo(this FrameworkElement element, double angle, double duration, Func<double, double> ease = null, double delay = 0)
        {
            return ArtefactAnimator.AddEase(element.GetNormalizedTransform<RotateTransform>(), RotateTransform.AngleProperty, angle, duration, ease, delay);
        }

        /// <summary>
        /// The transform of the given kind in the element's normalized transform group.
        /// </summary>
        public static T GetNormalizedTransform<T>(this FrameworkElement element) where T : Transform
        {
            return element.NormalizeTransformGroup().Children.OfType<T>().First();
        }
    }
}
