/*
 * Animates a layer of white rings: a DispatcherTimer calls CreateSomeBubbles, which picks a
 * relative reference point and schedules a burst of OneBubble calls near it. Each bubble is an
 * Ellipse added to LayoutRoot, scaled and faded, and removed when its fade completes. Stop and
 * Terminate halt the timer, then raise Stopped later.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using MineTro.Wpf.Controls;
using System.Windows.Threading;

using System.Linq;
using Artefact.Animation;

namespace MineTro.Presenter
{
    /// <summary>
    /// Interaction logic for RingClusters.xaml
    /// </summary>
    public partial class RingClusters : ILayerAnimation
    {
        private const int Min = 5;
        private const int Max = 9;

        private static Random _random = new Random();

        public RingClusters()
        {
            InitializeComponent();

            _timer = new DispatcherTimer();
            _timer.Tick += delegate { CreateSomeBubbles(); };

            Boom();
        }

        private void Boom()
        {
            // Draws one interval of 12 to 30 seconds; the tick handler does not change it, so
            // bursts repeat at that spacing.
            _timer.Interval = TimeSpan.FromSeconds(12 + (18 * _random.NextDouble()));
            _timer.Start();
        }

        private FrameworkElement CreateOneCluster()
        {
            var CLR = Colors.White;

            // Diameter runs from 20 to 80 and stroke from 2 to 10; opacity starts at 0, keeping
            // the ring invisible until OneBubble fades it in.
            var r = 20 + (60 * _random.NextDouble());

            var within = new Ellipse { Width = r, Height = r, Stroke = new SolidColorBrush(Color.FromScRgb(CLR.ScA, CLR.ScR, CLR.ScG, CLR.ScB)), StrokeThickness = 2 + (8 * _random.NextDouble()), Opacity = 0 };

            XCanvas.SetAnchorPoint(within, new Point(.5, .5));
            return within;
        }

        /// <summary>
        /// Next(2) yields 0 or 1, giving +1 or -1 with equal odds, so the vector below has
        /// components in (-1, 1).
        /// </summary>
        private double GetSignRandom()
        {
            return _random.Next(2) == 1 ? 1 : -1;
        }

        private Vector GetSignedRandomVector()
        {
            return new Vector(GetSignRandom() * _random.NextDouble(), GetSignRandom() * _random.NextDouble());
        }

        private void CreateSomeBubbles()
        {
            Point reference;

            // Redraws until the point lies within 0.1–0.9 on both axes, is more than 0.2 from the
            // previous burst and is outside _startZone (x 0.08–0.58, y 0.2–0.5).
            while (true)
            {
                reference = new Point(.1 + .8 * _random.NextDouble(), .1 + .8 * _random.NextDouble());
                var length = (LastReference - reference).Length;
                if (length <= 0.2) continue;
                if (_startZone.Contains(reference)) continue;

                LastReference = reference;
                break;
            }

            // count is fractional in [5, 9), so the loop runs 5 to 9 times; for example 7.4 yields
            // 8 rings.
            var count = Min + (Max - Min) * _random.NextDouble();
            for (var i = 0; i < count; i++)
            {
                var w = new Timeout(200 * _random.NextDouble());
                w.OnComplete(delegate { OneBubble(reference); });
            }
        }

        private Point LastReference;

        private void OneBubble(Point reference)
        {
            var ellipse = CreateOneCluster();
            // Measuring with unbounded space fills DesiredSize from Width and Height, so the scale
            // centre lands mid-ring and the ring grows from there.
            ellipse.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            ellipse.RenderTransform = ArtefactAnimator.NormalizeTransformGroup(ellipse);
            var scale = ellipse.GetNormalizedTransform<ScaleTransform>();
            scale.CenterX = ellipse.DesiredSize.Width / 2;
            scale.CenterY = ellipse.DesiredSize.Height / 2;
            ellipse.ScaleTo(0, 0);

            var originX = reference.X;
            var originY = reference.Y;

            var random = GetSignedRandomVector();
            // Offsets each ring by -0.07 to 0.17 per axis, scattering the burst around the
            // reference.
            originX += random.X * .07 + .1 * _random.NextDouble();
            originY += random.Y * .07 + .1 * _random.NextDouble();

            XCanvas.SetXRelative(ellipse, originX);
            XCanvas.SetYRelative(ellipse, originY);

            LayoutRoot.Children.Add(ellipse);

            var duration = 10 + (2 * _random.NextDouble());
            var buffer = 0.2;

            // For a duration of 10.8, scaling grows over 8.1 and shrinks over 2.7; delay is what
            // remains.
            var fadeIn = 3 * (duration / 4);
            var fadeOut = duration / 4;
            var delay = duration - (fadeIn + fadeOut);

            // Opacity rises to 0.2–0.6, then a second fade to 0 receives duration - 2 * buffer
            // (10.4 for 10.8); completing it removes the ring from LayoutRoot.
            ellipse.AlphaTo(.2 + .4 * _random.NextDouble(), buffer).OnComplete(delegate { ellipse.AlphaTo(0, buffer, null, duration - buffer * 2).OnComplete(delegate { LayoutRoot.Children.Remove(ellipse); }); });

            ellipse.ScaleTo(1, 1, fadeIn, AnimationTransitions.ExpoEaseOut).OnComplete(delegate { ellipse.ScaleTo(0, 0, fadeOut, AnimationTransitions.ExpoEaseIn, delay); });
        }

        public bool UseFadeInOut
        {
            get { return false; }
        }

        public event EventHandler Stopped;

        public void Stop()
        {
            _timer.Stop();

            // No new bursts start once the timer stops; Stopped fires only when this Timeout
            // completes.
            new Timeout(15000).OnComplete(delegate { Stopped.RaiseEvent(this, EventArgs.Empty); });
        }

        public void Terminate()
        {
            _timer.Stop();

            this.AlphaTo(0, 1).OnComplete(delegate { Stopped.RaiseEvent(this, EventArgs.Empty); });
        }

        private DispatcherTimer _timer;
        private Rect _startZone = new Rect(.08, .2, .5, .3);

        private bool _IsColorDodgeLayer;

        public bool IsColorDodgeLayer
        {
            get { return _IsColorDodgeLayer; }
            set { _IsColorDodgeLayer = value; }
        }

        public UIElement LayerElement
        {
            get { return this; }
        }
    }
}
