using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace MineTro.Wpf.Animation
{
    /// <summary>
    /// Animates a double from <see cref="From"/> to <see cref="To"/> along one of the
    /// <see cref="Equations"/>; a missing end takes the animated property's own value.
    /// </summary>
    public class PennerDoubleAnimation : DoubleAnimationBase
    {
        public static readonly DependencyProperty EquationProperty =
            DependencyProperty.Register("Equation", typeof(Equations), typeof(PennerDoubleAnimation), new PropertyMetadata(Equations.ExpoEaseOut));

        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(double?), typeof(PennerDoubleAnimation));

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(double?), typeof(PennerDoubleAnimation));

        public PennerDoubleAnimation()
        {
        }

        public PennerDoubleAnimation(Equations equation, double from, double to, Duration duration)
        {
            Equation = equation;
            From = from;
            To = to;
            Duration = duration;
        }

        public Equations Equation
        {
            get { return (Equations)GetValue(EquationProperty); }
            set { SetValue(EquationProperty, value); }
        }

        public double? From
        {
            get { return (double?)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public double? To
        {
            get { return (double?)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        protected override double GetCurrentValueCore(double defaultOriginValue, double defaultDestinationValue, AnimationClock animationClock)
        {
            double from = From ?? defaultOriginValue;
            double to = To ?? defaultDestinationValue;
            double t = animationClock.CurrentProgress ?? 1.0;
            return from + (to - from) * Ease(Equation, t);
        }

        /// <summary>
        /// The share of the way covered at progress t, both from 0 to 1.
        /// </summary>
        private static double Ease(Equations equation, double t)
        {
            switch (equation)
            {
                case Equations.ExpoEaseOut:
                    return t >= 1.0 ? 1.0 : 1.0 - Math.Pow(2, -10 * t);
                case Equations.CircEaseInOut:
                    return t < 0.5
                        ? (1.0 - Math.Sqrt(1.0 - 4 * t * t)) / 2
                        : (1.0 + Math.Sqrt(1.0 - Math.Pow(2 - 2 * t, 2))) / 2;
                default:
                    return t < 0.5 ? 2 * t * t : 1.0 - 2 * (1.0 - t) * (1.0 - t);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new PennerDoubleAnimation();
        }
    }
}
