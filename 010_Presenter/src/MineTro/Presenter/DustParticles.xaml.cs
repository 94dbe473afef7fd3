/*
 * Spawns small dust particles at random spots on a timer. Each particle fades in, drifts a short
 * way, fades out and is removed from LayoutRoot. The constructor starts a DispatcherTimer whose
 * Tick handler adds one particle and re-arms the timer with a new random delay. Stop halts
 * spawning but lets live particles finish before raising Stopped once a Timeout completes.
 * Terminate fades the whole control out and raises Stopped when that fade completes.
 */
using System;
using System.Windows.Controls;
using MineTro.Wpf.Controls;
using System.Windows;
using Artefact.Animation;
using System.Windows.Threading;

namespace MineTro.Presenter
{
    public partial class DustParticles : System.Windows.Controls.UserControl, ILayerAnimation
    {
        DispatcherTimer dispatchTimer;
        public event EventHandler Stopped;
        static Random rand = new Random();

        public DustParticles()
        {
            InitializeComponent();
            dispatchTimer = new DispatcherTimer();
            dispatchTimer.Tick += new EventHandler(dispatchNext);
            dispatchTimer.Start();
        }

        void dispatchNext(object sender, EventArgs e)
        {
            NewParticle();
            dispatchTimer.Stop();
            // Each tick rolls a fresh delay in [0, 1200) ms, so spawns come unevenly; NextDouble
            // 0.5 gives 600 ms.
            dispatchTimer.Interval = TimeSpan.FromMilliseconds(1200 * rand.NextDouble());
            dispatchTimer.Start();
        }

        private UIElement GetRandomParticle()
        {
            // Side length falls in [7, 10).
            double a = rand.NextDouble() * 3;
            var particle = new DustParticle { 
                 Width = 7 + a, 
                 Height = 7 + a, 
                 Opacity = 0 
            };
            XCanvas.SetAnchorPoint(particle, new Point(0.5, 0.5));
            return particle;
        }

        private double GetMinusOneOrOne()
        {
            // Next(2) yields 0 or 1, so the sign is picked with even odds.
            return rand.Next(2) == 1 ? 1 : -1;
        }

        private void NewParticle()
        {
            IsColorDodgeLayer = true;
            var particle = GetRandomParticle();
            var x = rand.NextDouble();
            var y = rand.NextDouble();
            XCanvas.SetXRelative(particle, x);
            XCanvas.SetYRelative(particle, y);
            LayoutRoot.Children.Add(particle);
            // Each component lies in (-1, 1), giving a random heading and length.
            var direction = new Vector(rand.NextDouble() * GetMinusOneOrOne(), rand.NextDouble() * GetMinusOneOrOne());
            // Drift in relative units: x 0.5, rate 0.05, direction.X -0.6 gives calcX 0.47.
            var rate = (0.04 + rand.NextDouble() * .04);
            var calcX = x + rate * direction.X;
            var calcY = y + rate * direction.Y;
            // Duration 1 to 2.5; a third of it goes to fading in, so 2.4 gives 0.8 for the fade-in
            // and 2.4 - 1.6 = 0.8 as the extra fade-out argument.
            var duration = 1 + 1.5 * rand.NextDouble();
            var durationPercentage = duration / 3;
            // Removing the particle on the final completion keeps LayoutRoot from growing without
            // bound.
            particle.AlphaTo(.4 + .4 * rand.NextDouble(), durationPercentage)
                .OnComplete((eo, d) => particle.AlphaTo(0, durationPercentage, null, duration - durationPercentage * 2.0)
                .OnComplete((eso, ds) => LayoutRoot.Children.Remove(particle)));

            ArtefactAnimator.AddEase(particle, XCanvas.XRelativeProperty, calcX, duration, null);
            ArtefactAnimator.AddEase(particle, XCanvas.YRelativeProperty, calcY, duration, null);
        }
        public void Stop()
        {
            dispatchTimer.Stop();
            new Timeout(2500, true).Complete += t => ExtensionMethods.RaiseEvent(Stopped, this, EventArgs.Empty);
        }
        public void Terminate()
        {
            dispatchTimer.Stop();
            this.AlphaTo(0, 1).Complete += (o, e) => ExtensionMethods.RaiseEvent(Stopped, this, EventArgs.Empty);
        }

        public bool UseFadeInOut { get { return false; } }

        bool isColorDodge;
        public bool IsColorDodgeLayer
        {
            get { return isColorDodge; }
            set { isColorDodge = value; }
        }


        public UIElement LayerElement { get { return this; } }
    }
}
