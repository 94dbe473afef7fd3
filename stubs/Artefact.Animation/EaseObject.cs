// Stand-in for Artefact.Animation (not served by any registry): one running ease. After its delay
// it takes the current values of its properties and moves them to the end values over its
// duration, along its ease curve, then raises Complete.
using System;
using System.Windows;

namespace Artefact.Animation
{
    public class EaseObject
    {
        private readonly double[] startValues;
        private readonly GetterSetterData[] data;
        private readonly object[] endValues;
        private readonly double duration;
        private readonly double delay;
        private readonly Func<double, double> ease;
        private double elapsed;
        private bool started;

        internal EaseObject(object target, object[] properties, object[] endValues, double duration, Func<double, double> ease, double delay)
        {
            Target = target;
            Properties = properties;
            this.endValues = endValues;
            this.duration = duration;
            this.ease = ease;
            this.delay = delay;
            startValues = new double[properties.Length];
            data = new GetterSetterData[properties.Length];
        }

        internal object Target { get; private set; }

        internal object[] Properties { get; private set; }

        public event EaseObjectHandler Complete;

        public EaseObject OnComplete(EaseObjectHandler handler)
        {
            Complete += handler;
            return this;
        }

        /// <summary>
        /// Ends the ease where it stands, without raising Complete.
        /// </summary>
        public void Stop()
        {
            ArtefactAnimator.Remove(this);
        }

        /// <summary>
        /// Moves the ease on by the given seconds; true once it has reached its end.
        /// </summary>
        internal bool Update(double seconds)
        {
            elapsed += seconds;
            if (elapsed < delay)
                return false;
            if (!started)
            {
                started = true;
                for (int i = 0; i < Properties.Length; i++)
                {
                    var property = Properties[i] as DependencyProperty;
                    if (property != null)
                        startValues[i] = Convert.ToDouble(((DependencyObject)Target).GetValue(property));
                    else
                    {
                        data[i] = new GetterSetterData { ValueEnd = endValues[i] };
                        data[i].ValueStart = AnimationTypes.GetGetterSetter((string)Properties[i]).Getter(Target, data[i]);
                    }
                }
            }
            double percent = duration <= 0 ? 1 : Math.Min(1, (elapsed - delay) / duration);
            double eased = ease == null ? percent : ease(percent);
            for (int i = 0; i < Properties.Length; i++)
            {
                var property = Properties[i] as DependencyProperty;
                if (property != null)
                    ((DependencyObject)Target).SetValue(property, EaseHelper.EaseValue(startValues[i], Convert.ToDouble(endValues[i]), eased));
                else
                    AnimationTypes.GetGetterSetter((string)Properties[i]).Setter(Target, data[i], eased);
            }
            return percent >= 1;
        }

        internal void RaiseComplete()
        {
            if (Complete != null)
                Complete(this, 1);
        }
    }
}
