using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Artefact.Animation;

namespace MineTro.Presenter
{
    /// <summary>
    /// The animated presentation background: a gradient, the scrolling text and the layer
    /// animations that are started on it, all drawn at <see cref="renderSize"/> pixels across and
    /// scaled up to the control's size.
    /// </summary>
    public class AnimationCombo : AnimationComboX
    {
        internal readonly List<AnimationItem> availableAnimations;
        internal readonly Dictionary<AnimationItem, ILayerAnimation> animationPoolMap = new Dictionary<AnimationItem, ILayerAnimation>();
        internal readonly FrameClock clock = new FrameClock();
        internal readonly ScrollingText step35 = new ScrollingText();
        internal double renderSize = 1024;

        public AnimationCombo()
        {
            availableAnimations = typeof(AnimationCombo).Assembly.GetTypes()
                .Where(t => typeof(ILayerAnimation).IsAssignableFrom(t) && !t.IsInterface)
                .Select(t => new AnimationItem(t)).ToList();
            background.Children.Add(new TwoStopsLinearGradient());
            scrollingTextHost.Content = step35;
            SizeChanged += (s, e) => UpdateRenderSize35();
        }

        public bool IsVerticalSyncing()
        {
            // Only hardware rendering presents its frames in step with the display.
            return RenderCapability.Tier >> 16 == 2;
        }

        internal void UpdateRenderSize35()
        {
            if (ActualWidth > 0)
                cachedBackgroundContent.CacheMode = new BitmapCache(Math.Min(1, renderSize / ActualWidth));
        }

        /// <summary>
        /// Shows the title and subtitle in front of the animation and scrolls the given strings
        /// behind it; "%TIME%" and "%DATE%" scroll the current time and date.
        /// </summary>
        public void ShowTitle(string title, string subTitle, string[] scrollingText)
        {
            titleHost.Content = new TitlePresenter(title, subTitle);
            step35.Strings = scrollingText;
        }

        /// <returns>The running animation of the item.</returns>
        public ILayerAnimation StartAnimation(AnimationItem item)
        {
            if (animationPoolMap.ContainsKey(item))
                return animationPoolMap[item];
            var animation = item.CreateAnimation();
            animationPoolMap.Add(item, animation);
            var element = animation.LayerElement;
            animation.Stopped += (s, e) =>
            {
                if (animation.UseFadeInOut)
                    element.AlphaTo(0, 1).OnComplete((o, p) => Remove(item, element));
                else
                    Remove(item, element);
            };
            (animation.IsColorDodgeLayer ? colorDodge : background).Children.Add(element);
            if (animation.UseFadeInOut)
            {
                element.Opacity = 0;
                element.AlphaTo(1, 1);
            }
            return animation;
        }

        /// <param name="terminate">Ends the animation at once instead of letting it run out.</param>
        public void StopAnimation(ILayerAnimation animation, bool terminate)
        {
            if (terminate)
                animation.Terminate();
            else
                animation.Stop();
        }

        private void Remove(AnimationItem item, UIElement element)
        {
            animationPoolMap.Remove(item);
            colorDodge.Children.Remove(element);
            background.Children.Remove(element);
        }

        /// <summary>
        /// Counts the frames that WPF renders, a second at a time.
        /// </summary>
        internal class FrameClock
        {
            private readonly Stopwatch watch = Stopwatch.StartNew();
            private int frames;

            public FrameClock()
            {
                CompositionTarget.Rendering += (s, e) =>
                {
                    frames++;
                    if (watch.ElapsedMilliseconds < 1000)
                        return;
                    FramesPerSecond = frames * 1000 / (int)watch.ElapsedMilliseconds;
                    frames = 0;
                    watch.Restart();
                };
            }

            public int FramesPerSecond { get; private set; }
        }
    }
}
