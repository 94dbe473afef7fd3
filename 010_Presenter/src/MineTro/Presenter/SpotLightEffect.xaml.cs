/*
 * Wraps a SpotLightAnimator over the spotLight and spotDark shapes on the canvas as a layer. Stop
 * disposes the animator and raises Stopped at once. Terminate does the same.
 */
using System;
using MineTro.Wpf;

namespace MineTro.Presenter
{
    public partial class SpotLightEffect : ILayerAnimation
    {
        private readonly SpotLightAnimator _animator;

        public SpotLightEffect()
        {
            InitializeComponent();
            _animator = new SpotLightAnimator(canvas, new[] {spotLight, spotDark}, 0.1, 0.2, 1, 0.5);
        }

        public void Stop()
        {
            _animator.Dispose();
            Stopped.RaiseEvent(this, EventArgs.Empty);
        }

        public void Terminate()
        {
            Stop();
        }

        /// <summary>
        /// The layer leaves its fade-in and fade-out to the caller, unlike BackgroundBubbles.
        /// </summary>
        public bool UseFadeInOut => true;

        public event EventHandler Stopped;

        public bool IsColorDodgeLayer => false;

        public System.Windows.UIElement LayerElement => this;
    }
}
