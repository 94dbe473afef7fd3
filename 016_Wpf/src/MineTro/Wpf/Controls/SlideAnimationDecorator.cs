using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// Slides its child in from below and out again while fading it.
    /// </summary>
    public class SlideAnimationDecorator : Decorator
    {
        private readonly TranslateTransform slide = new TranslateTransform();

        public SlideAnimationDecorator()
        {
            ClipToBounds = true;
        }

        /// <summary>
        /// Shows the child and slides it in after delay seconds, taking duration seconds.
        /// </summary>
        public void Show(double delay, double duration)
        {
            Show(delay, duration, null);
        }

        /// <summary>
        /// Shows the child as Show(delay, duration) does, then calls completed.
        /// </summary>
        public void Show(double delay, double duration, Action completed)
        {
            Visibility = Visibility.Visible;
            Animate(0, 1, delay, duration, completed);
        }

        /// <summary>
        /// Slides the child out in duration seconds, then collapses the decorator.
        /// </summary>
        public void Hide(double duration)
        {
            Hide(duration, null);
        }

        /// <summary>
        /// Hides the child as Hide(duration) does, then calls completed.
        /// </summary>
        public void Hide(double duration, Action completed)
        {
            Animate(ActualHeight, 0, 0, duration, () =>
            {
                Visibility = Visibility.Collapsed;
                if (completed != null)
                    completed();
            });
        }

        private void Animate(double offset, double opacity, double delay, double duration, Action completed)
        {
            var move = new DoubleAnimation(offset, TimeSpan.FromSeconds(duration)) { BeginTime = TimeSpan.FromSeconds(delay) };
            var fade = new DoubleAnimation(opacity, TimeSpan.FromSeconds(duration)) { BeginTime = TimeSpan.FromSeconds(delay) };
            if (Child != null)
                Child.RenderTransform = slide;
            if (completed != null)
                fade.Completed += (sender, e) => completed();
            slide.BeginAnimation(TranslateTransform.YProperty, move);
            BeginAnimation(OpacityProperty, fade);
        }
    }
}
