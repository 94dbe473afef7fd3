/*
 * Keeps a layer of translucent white bubbles drifting up from below the bottom edge. A
 * DispatcherTimer fires at random intervals and adds one bubble per tick while the layer holds
 * fewer than BubbleCount children. Each bubble is an Ellipse with a blur, rendered once into a
 * frozen bitmap at system DPI. The bubble fades in, drifts to a target above the top edge, fades
 * out and then removes itself, which frees a slot for the next spawn. Stop halts spawning and
 * raises Stopped through a Timeout of 30000. Terminate fades the whole layer to zero and raises
 * Stopped when that fade completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Artefact.Animation;
using MineTro.Wpf;
using MineTro.Wpf.Controls;

namespace MineTro.Presenter
{
    public partial class BackgroundBubbles : ILayerAnimation
    {
        /// <summary>
        /// Cap on live bubbles. Bubbles remove themselves after fading out, so the count falls
        /// again and spawning resumes.
        /// </summary>
        private const int BubbleCount = 20;
        private const int BubbleBlur = 0;
        private static readonly Random r = new Random();
        private readonly System.Windows.Threading.DispatcherTimer _timer;

        public BackgroundBubbles()
        {
            InitializeComponent();
            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Tick += (s, e) =>
            {
                if (LayoutRoot.Children.Count < BubbleCount)
                {
                    CreateParticle();
                }
                _timer.Stop();
                // Each tick picks a new random delay of 150 + 1500 * NextDouble, which gives 150
                // to 1650 ms. The timer is stopped and restarted so that the new interval takes
                // effect.
                _timer.Interval = TimeSpan.FromMilliseconds(150+(1500*r.NextDouble()));
                _timer.Start();
            };
            _timer.Start();
        }

        public bool UseSolidBubbles { get; set; }

        UIElement CreateBubbleElement()
        {
            var color = Colors.White;
            // Diameter is 20 to 80 and blur radius is 2 to 16, because Next excludes its upper
            // bound. Opacity starts at 0 so the fade-in begins from invisible.
            var particle = new Image
            {
                Source = ToImageSource(20 + 60 * r.NextDouble(), r.Next(2, 17), color),
                Opacity = 0
            };
            XCanvas.SetAnchorPoint(particle, new Point(0.5, 0.5));

            return particle;
        }

        ImageSource ToImageSource(double size, double blur, Color color)
        {
            var test = UseSolidBubbles;
            // Non-solid bubbles get a fill at 30% of the colour's alpha and a full-colour ring of
            // size/10. Solid bubbles get a full fill and no stroke.
            var fillColor = test ? color : Color.FromScRgb(color.ScA*0.3f, color.ScR, color.ScG, color.ScB);
            var strokeColor = test ? color : color;

            var el = new Ellipse
            {
                Width = size,
                Height = size,
                Fill = new SolidColorBrush(fillColor),
                Stroke = new SolidColorBrush(strokeColor),
                StrokeThickness = UseSolidBubbles ? 0 : size / 10F
            };
            var be = new BlurEffect {Radius = blur};
            el.Effect = be;
            el.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // The bitmap is padded by the blur radius on each side, plus 1, so the blurred edge is
            // not clipped. For example, size 40 with blur 5 gives 51 x 51.
            var width = el.DesiredSize.Width + (blur*2);
            var height = el.DesiredSize.Height + (blur*2);
            width++;
            height++;
            el.Arrange(new Rect(new Size(width, height)));

            var widthFactor = (int) DpiHelper.SystemDpiX;
            var heightFactor = (int) DpiHelper.SystemDpiY;
            // Pixel size scales by DPI/96, multiplying before dividing. At 144 DPI, 51 * 144 / 96
            // = 76 after integer division.
            var source = new RenderTargetBitmap((int)width * widthFactor / 96, (int)height * heightFactor / 96,
                widthFactor,
                heightFactor, PixelFormats.Pbgra32);
            source.Render(el);
            source.Freeze();

            return source;
        }

        double Direction()
        {
            return r.Next(2) == 1 ? 1 : -1;
        }

        void CreateParticle()
        {
            var child = CreateBubbleElement();
            // Start x lies in [-0.05, 1.0) and y = 1.1, so every bubble begins just below the
            // visible area.
            var x = -0.05 + 1.05 * r.NextDouble();
            var y = 1.1;
            XCanvas.SetXRelative(child, x);
            XCanvas.SetYRelative(child, y);
            LayoutRoot.Children.Add(child);

            // The bubble always rises by -1 per unit, with a sideways drift of 0.2 to 0.8 to
            // either side. Bubbles that start near an edge are forced to drift inward instead.
            var v = new Vector((0.2 + 0.6 * r.NextDouble()) * Direction(), -1);
            if (x < 0.2) v.X = r.NextDouble();
            if (x > 0.8) v.X = -r.NextDouble();

            const double maxSpeed = 1.5;
            // The target is start + 1.5 * v. Y always ends at 1.1 - 1.5 = -0.4, beyond the top
            // edge.
            var ix = x + maxSpeed * v.X;
            var iy = y + maxSpeed * v.Y;

            var viewDuration = 20 + 10 * r.NextDouble();
            var fadeDuration = 0.5;
            var alpha = 0.2 + 0.4 * r.NextDouble();
            // Delay before the fade-out. With viewDuration 25, the fade-in takes 0.5, the chained
            // fade-out waits 24 and then takes 0.5, so it ends with the 25-long movement.
            var pos = viewDuration - (fadeDuration*2);

            child.AlphaTo(alpha, fadeDuration).OnComplete((o, f) =>
            {
                child.AlphaTo(0, fadeDuration, null, pos).OnComplete(
                    (obj, f1) => LayoutRoot.Children.Remove(child));
            });
            ArtefactAnimator.AddEase(child, XCanvas.XRelativeProperty, ix, viewDuration, null);
            ArtefactAnimator.AddEase(child, XCanvas.YRelativeProperty, iy, viewDuration, null);
        }

        public void Stop()
        {
            _timer.Stop();
            var timeout = new Artefact.Animation.Timeout(30000);
            timeout.Complete += (s) => Stopped.RaiseEvent(this, EventArgs.Empty);
        }

        public void Terminate()
        {
            _timer.Stop();
            this.AlphaTo(0, 1).Complete += (e, f) => Stopped.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// This layer does its own fading in CreateParticle and Terminate.
        /// </summary>
        public bool UseFadeInOut => false;

        public event EventHandler Stopped;

        public bool IsColorDodgeLayer { get; set; }

        public UIElement LayerElement => this;
    }
}
