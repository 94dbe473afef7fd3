// Stand-in for Artefact.Animation (not served by any registry): ease curves, each mapping the share
// of the duration that has passed (0 to 1) to the share of the way to the end value.
using System;

namespace Artefact.Animation
{
    public static class AnimationTransitions
    {
        public static readonly Func<double, double> CubicEaseIn = p => p * p * p;

        public static readonly Func<double, double> CubicEaseOut = p => 1 - Math.Pow(1 - p, 3);

        public static readonly Func<double, double> ExpoEaseIn = p => p <= 0 ? 0 : Math.Pow(2, 10 * (p - 1));

        public static readonly Func<double, double> ExpoEaseOut = p => p >= 1 ? 1 : 1 - Math.Pow(2, -10 * p);

        public static readonly Func<double, double> CircEaseOut = p => Math.Sqrt(1 - (p - 1) * (p - 1));

        public static readonly Func<double, double> SineEaseOut = p => Math.Sin(p * Math.PI / 2);
    }
}
