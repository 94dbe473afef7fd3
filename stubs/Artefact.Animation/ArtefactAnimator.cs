// Stand-in for Artefact.Animation (not served by any registry): starts eases and moves all running
// ones on each frame that WPF renders. A new ease on a property that another ease of the same
// target is moving ends that other one.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Artefact.Animation
{
    public static class ArtefactAnimator
    {
        private static readonly List<EaseObject> running = new List<EaseObject>();
        private static readonly Stopwatch clock = new Stopwatch();

        public static EaseObject AddEase(object target, object property, double value, double duration, Func<double, double> ease = null, double delay = 0)
        {
            return AddEase(target, new[] { property }, new object[] { value }, duration, ease, delay);
        }

        public static EaseObject AddEase(object target, object[] properties, object[] values, double duration, Func<double, double> ease = null, double delay = 0)
        {
            running.RemoveAll(e => e.Target == target && e.Properties.Intersect(properties).Any());
            var easeObject = new EaseObject(target, properties, values, duration, ease, delay);
            easeObject.Update(0);
            running.Add(easeObject);
            if (!clock.IsRunning)
            {
                clock.Restart();
                CompositionTarget.Rendering += OnRendering;
            }
            return easeObject;
        }

        /// <summary>
        /// Gives the element a render transform of a scale, a skew, a rotation and a translation, in
        /// that order, keeping a single transform of one of these kinds that it had.
        /// </summary>
        public static TransformGroup NormalizeTransformGroup(this UIElement element)
        {
            var group = element.RenderTransform as TransformGroup;
            if (group != null)
                return group;
            var old = element.RenderTransform;
            group = new TransformGroup();
            group.Children.Add(old as ScaleTransform ?? new ScaleTransform());
            group.Children.Add(old as SkewTransform ?? new SkewTransform());
            group.Children.Add(old as RotateTransform ?? new RotateTransform());
            group.Children.Add(old as TranslateTransform ?? new TranslateTransform());
            element.RenderTransform = group;
            return group;
        }

        internal static void Remove(EaseObject easeObject)
        {
            running.Remove(easeObject);
        }

        private static void OnRendering(object sender, EventArgs e)
        {
            double seconds = clock.Elapsed.TotalSeconds;
            clock.Restart();
            foreach (var easeObject in running.ToArray())
            {
                if (running.Contains(easeObject) && easeObject.Update(seconds))
                {
                    running.Remove(easeObject);
                    easeObject.RaiseComplete();
                }
            }
            if (running.Count == 0)
            {
                clock.Stop();
                CompositionTarget.Rendering -= OnRendering;
            }
        }
    }
}
