/*
 * An animated two-stop gradient. Two ColorAnimators recolour the stops, and a HueRotator turns the
 * gradient through hueRotation. All of them are created inside a smoothed-animation scope, and the
 * disposables it commits are later released by Dispose. Both stops start from one random hue
 * outside the hidden band from 270 to 320, and each animator checks its new hues against the other
 * animator's current hue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MineTro.Wpf.Controls;

namespace MineTro.Presenter
{
    /// <summary>
    /// Interaction logic for TwoStopsLinearGradient.xaml
    /// </summary>
    public partial class TwoStopsLinearGradient : UserControl, IDisposable
    {
        #region static fields

        const double mpMaxS = 0.8;
        const double mpMaxV = 0.3;
        static Random rnd = new Random();

        #endregion

        #region fields

        private ColorAnimator firstColorAnimator;
        private ColorAnimator secondColorAnimator;
        private IDisposable[] disposables;
        /// <summary>
        /// When this is false, IsHueValid also rejects hues close to the other stop's current hue.
        /// The constructor sets it to true.
        /// </summary>
        public bool AlowSimilarColors { get; set; }
        private double hiddenHueStart = 270, hiddenHueEnd = 320;

        #endregion

        #region constructor

        public TwoStopsLinearGradient()
        {
            this.InitializeComponent();
            this.AlowSimilarColors = true;
            var defaultColor = HSVColor.FromColor(this.firstGradientStop.Color);

            #region set random anim color

            // Rejection sampling: about 86% of hues are allowed, so the loop ends quickly.
            while (true)
            {
                defaultColor.Hue = (float)(rnd.NextDouble() * 360);
                if (this.IsAllowedHue(defaultColor.Hue))
                {
                    break;
                }
            }

            #endregion

            using (AnimationScopes.BeginSmoothedAnimationContext())
            {
                #region set gradient stop color

                this.firstGradientStop.Color = (Color)defaultColor;
                // The lambda reads secondColorAnimator only when invoked, so it can refer to the
                // animator assigned two lines below.
                this.firstColorAnimator = new ColorAnimator(defaultColor.ToColor(), false, this.OnFirstColorChanged, mpMaxS, mpMaxV, h => this.IsHueValid(h, this.secondColorAnimator));
                this.secondGradientStop.Color = (Color)defaultColor;
                this.secondColorAnimator = new ColorAnimator(defaultColor.ToColor(), false, this.OnSecondColorChanged, mpMaxS, mpMaxV, h => this.IsHueValid(h, this.firstColorAnimator));

                #endregion

                this.firstColorAnimator.Start(true);
                this.secondColorAnimator.Start(true);

                #region rotate angle animation

                var maxAngle = -180d;
                var minAngle = 180d;
                // The HueRotator is not stored; it delivers angles between -180 and 180 to
                // OnAngleChanged.
                new HueRotator(maxAngle, minAngle, this.OnAngleChanged, 1, 1);

                #endregion

                // Closes the scope opened above. The returned array is what Dispose releases.
                this.disposables = AnimationScopes.CommitSmoothedAnimationContext();
            }
        }

        #endregion

        #region private methods

        private bool IsHueValid(double newHue, ColorAnimator other)
        {
            var isDiffFromNecessaryColor = this.IsAllowedHue(newHue);

            if (!isDiffFromNecessaryColor)
                return false;

            if (this.AlowSimilarColors)
                return true;

            return !this.AreSimilarHues(newHue, other.CurrentHue);
        }

        private bool AreSimilarHues(double a, double b)
        {
            // A value above 360 wraps once. After that, a gap under 110 or over 250 means the
            // circular distance is under 110: 30 and 300 differ by 270, so they count as similar.
            if (a > 360)
                a -= 360;

            if (b > 360)
                b -= 360;

            double diff = Math.Abs(a - b);
            return diff < 110 || diff > 250;
        }

        private bool IsAllowedHue(double hue)
        {
            // The interval is open, so 270 and 320 themselves are allowed.
            return !(hue > hiddenHueStart && hue < hiddenHueEnd);
        }

        #endregion

        #region handlers

        void OnFirstColorChanged(Color newColor)
        {
            this.firstGradientStop.Color = newColor;
        }

        void OnSecondColorChanged(Color newColor)
        {
            this.secondGradientStop.Color = newColor;
        }

        void OnAngleChanged(double angle)
        {
            this.hueRotation.Angle = angle;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // The array is null if the constructor did not reach the commit.
            if (this.disposables == null)
                return;
            foreach (var disposable in this.disposables)
            {
                disposable.Dispose();
            }
        }

        #endregion
    }
}
