/*
 * On left mouse release, fires eight bursts of randomly coloured circles: one from each corner of
 * LayoutRoot and four from its centre. CreateBlast places each circle with CreateParticle and
 * picks a random outward direction and distance. Each circle slides there while fading over 10 and
 * removes itself when the slide completes. ToImageSource draws each circle as a blurred Ellipse
 * rendered into a frozen, DPI-scaled bitmap.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Artefact.Animation;
using MineTro.Wpf;

namespace MineTro.Presenter
{
    public partial class Circles
    {
        private readonly Random _random = new Random();

        public Circles()
        {
            InitializeComponent();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
          // The signs point each corner burst into the area. For example, the top-left burst uses
          // (1,1), which moves right and down.
          CreateBlast(new Point(0, 0), 20, 1, 1);
          CreateBlast(new Point(0, LayoutRoot.ActualHeight), 20, 1, -1);
          CreateBlast(new Point(LayoutRoot.ActualWidth, 0), 20, -1, 1);
          CreateBlast(new Point(LayoutRoot.ActualWidth, LayoutRoot.ActualHeight), 20, -1, -1);

            // The centre bursts cover all four diagonal quadrants, with 20 circles on two of them
            // and 10 on the other two.
            var center = new Point(LayoutRoot.ActualWidth / 2, LayoutRoot.ActualHeight / 2);
            CreateBlast(center, 20, 1, 1);
            CreateBlast(center, 20, -1, -1);
            CreateBlast(center, 10, 1, -1);
            CreateBlast(center, 10, -1, 1);
        }

        void CreateBlast(Point p, int count, double vectorX = 1, double vectorY = 1)
        {
            // Maximum travel is half the larger side. Random.Next(30, rad) needs rad to be at
            // least 30.
            var rad = (int)Math.Round(Math.Max(LayoutRoot.ActualWidth, LayoutRoot.ActualHeight) / 2, 1);
            for (var i = 0; i < count; i++)
            {
                var child = CreateParticle(p.X, p.Y);

                // Each component lies in [0,1) and is multiplied by the burst's sign, so every
                // circle in a burst moves into the same quadrant.
                var x = Math.Abs(_random.NextDouble()) * vectorX;
                var y = Math.Abs(_random.NextDouble()) * vectorY;
                var vector = new Vector(x, y);

                var rand = _random.Next(30, rad);
                // Example: a vector of (0.5, 0.3) and a rand of 100 give an offset of (50, 30)
                // from the origin point.
                var newVector = Vector.Multiply(rand, vector);
                var dur = 10;
              // The fade eases in while the slide eases out, so circles move fast early and vanish
              // late.
              child.AutoAlphaTo(0, dur, AnimationTransitions.CubicEaseIn);
              child.SlideTo(p.X + newVector.X, p.Y + newVector.Y, dur, AnimationTransitions.CubicEaseOut).Complete += (e, s) =>
                {
                  LayoutRoot.Children.Remove(child);
                };
            }
        }

        public UIElement CreateParticle(double x, double y)
        {
            // Diameter is 5 to 49, blur is 0 to 14 and the colour is a random opaque RGB.
            // ToImageSource then scales the alpha to 0.8.
            var size = _random.Next(5, 50);
            var imageSource = ToImageSource(size, 0.8, _random.Next(0, 15), new Color
            {
                R = (byte)(_random.NextDouble() * 255),
                G = (byte)(_random.NextDouble() * 255),
                B = (byte)(_random.NextDouble() * 255),
                A = 255
            });
          var child = new Image { Source = imageSource };
            // Offsetting by half the size centres the image on the given point, ignoring the blur
            // padding.
            Canvas.SetLeft(child, x - (size / 2d));
            Canvas.SetTop(child, y - (size / 2d));
            LayoutRoot.Children.Add(child);
            return child;
        }

        ImageSource ToImageSource(double size, double opacity, double blur, Color color)
        {
            var el = new Ellipse { Fill = new SolidColorBrush(Color.FromScRgb((float)opacity * color.ScA, color.ScR, color.ScG, color.ScB)), Height = size, Width = size };
            var be = new BlurEffect { Radius = blur };
            el.Effect = be;
            el.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // Pads by the blur radius on each side, plus 1, so the blurred edge is not cut off,
            // the same as in BackgroundBubbles.
            var width = el.DesiredSize.Width + (blur * 2);
            var height = el.DesiredSize.Height + (blur * 2);
            width++;
            height++;
            el.Arrange(new Rect(new Size(width, height)));

            var scalingFactorX = (int)DpiHelper.SystemDpiX;
            var scalingFactorY = (int)DpiHelper.SystemDpiY;
            var square = new RenderTargetBitmap((int) width * scalingFactorX / 96, (int) height * scalingFactorY / 96,
                scalingFactorX, scalingFactorY, PixelFormats.Pbgra32);
            square.Render(el);
            square.Freeze();

            return square;
        }
    }
}
