/*
 * A full-canvas overlay of three pale white stripes that slowly rotate; each stripe fades from
 * translucent white at its top edge to transparent at its bottom. On the first Loaded event, the
 * stripes are built inside a smoothed animation scope. A HueRotator is also created there, and the
 * disposables the scope returns are stored for Stop. Commit(w, h) sizes and places the stripes
 * whenever the canvas size changes. Commit(angle) turns them on each HueRotator callback. The
 * shared center field shifts every stripe off the middle of the canvas.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Artefact.Animation;
using Math = System.Math;

namespace MineTro.Presenter
{
	public class AuroraLine1 : Canvas, ILayerAnimation
	{
		const double SlideDuration = 60;
		const double SmoothingFactor = 0.8;
		const byte StripeAlpha = 0x33;
		/// <summary>
		/// Stripes that Commit(angle) rotates; it stays null until the first Loaded event, so it
		/// also marks whether setup has run.
		/// </summary>
		List<AuroraStripe> elements;
		IDisposable [ ] tasks;
		static Random MyRandom = new Random();
		/// <summary>
		/// Stripe offset as a fraction of the canvas width and height; this starting value is the
		/// "old" center on the first UpdateColors call.
		/// </summary>
		Point center = new Point(0.1, 0.3);

		public AuroraLine1()
		{
			Background = Brushes.Transparent;
			ClipToBounds = true;
			Loaded += OnLoaded;
		}

		void OnLoaded(object sender, RoutedEventArgs e)
		{
		    // Loaded can fire more than once, and this check keeps stripes and the SizeChanged
		    // handler from being added again.
		    if (elements == null)
		    {
		        using (AnimationScopes.BeginSmoothedAnimationContext())
		        {
		            elements = new List<AuroraStripe>();
		            SizeChanged += OnSizeChanged;
		            CreateGradientBrush();
		            var s = new HueRotator(0, 1080,
		                                new HueRotator.AngleChangedHandler(changed), 1, 1) {smootingFactor = SmoothingFactor, damping = 0};
		            // Collects what was started inside the scope so that Stop can dispose it
		            // later.
		            tasks = AnimationScopes.CommitSmoothedAnimationContext();
		        }
		    }
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			Commit(e.NewSize.Width, e.NewSize.Height);
		}

		private void CreateGradientBrush()
		{

			{
				var border = new Border();
				border.Background = new LinearGradientBrush()
				    {
				        StartPoint = new Point(0.5, 0),
				        EndPoint = new Point(0.5, 1),
				        GradientStops = new GradientStopCollection()
				            {
				                new GradientStop(Color.FromArgb(0x33, 0xff, 0xff, 0xff), 0),
				                new GradientStop(Color.FromArgb(0x00, 0xff, 0xff, 0xff), 1),
				            },
				    };
				// Stripes start invisible, and UpdateColors fades them in after they have been
				// placed.
				border.Opacity = 0;
				border.RenderTransform = new RotateTransform(0);
				UIElement element0 = border;
				Children.Add(element0);
				elements.Add(new AuroraStripe { AngleOffset = 0, Element = element0, Alpha = StripeAlpha });
			}
			{
				var border = new Border();
				border.Background = new LinearGradientBrush()
				    {
				        StartPoint = new Point(0.5, 0),
				        EndPoint = new Point(0.5, 1),
				        GradientStops = new GradientStopCollection()
				            {
				                new GradientStop(Color.FromArgb(0x33, 0xff, 0xff, 0xff), 0),
				                new GradientStop(Color.FromArgb(0x00, 0xff, 0xff, 0xff), 1),
				            },
				    };
				border.Opacity = 0;
				border.RenderTransform = new RotateTransform();
				UIElement element6 = border;
				elements.Add(new AuroraStripe { AngleOffset = 6, Element = element6, Alpha = StripeAlpha });
				Children.Add(element6);
			}
			{
				var border = new Border();
				border.Background = new LinearGradientBrush()
				    {
				        StartPoint = new Point(0.5, 0),
				        EndPoint = new Point(0.5, 1),
				        GradientStops = new GradientStopCollection()
				            {
				                new GradientStop(Color.FromArgb(0x33, 0xff, 0xff, 0xff), 0),
				                new GradientStop(Color.FromArgb(0x00, 0xff, 0xff, 0xff), 1),
				            },
				    };
				border.Opacity = 0;
				border.RenderTransform = new RotateTransform();
				UIElement element_6 = border;
				elements.Add(new AuroraStripe { AngleOffset = -6, Element = element_6, Alpha = StripeAlpha });
				Children.Add(element_6);
			}
			// Before the first layout pass ActualWidth and ActualHeight are 0, so the stripes get
			// zero size until SizeChanged calls Commit with real values.
			Commit(ActualWidth, ActualHeight);
			UpdateColors();
		}

        void UpdateColors()
		{
			var oldCenter = center;
			// X falls in [0.1, 0.3) and Y = 0.4 - X falls in (0.1, 0.3], so the two offsets always
			// sum to 0.4 in magnitude.
			center.X = 0.1 + MyRandom.NextDouble() * 0.2;
			center.Y = 0.4 - center.X;
			while (true)
			{
				center.X *= MyRandom.NextDouble() > 0.5 ? 1 : -1;
				center.Y *= MyRandom.NextDouble() > 0.5 ? 1 : -1;

				// Signs are re-drawn until at least one axis differs in sign from the old center.
				// Starting from (0.1, 0.3), a draw of (0.15, 0.25) repeats, while (0.15, -0.25)
				// stops the loop.
				if (center.X * oldCenter.X <= 0 || center.Y * oldCenter.Y <= 0)
					break;
				if (center.X < 0 && center.Y < 0)
					break;
			}

			Commit(ActualWidth, ActualHeight);

			foreach (var element in elements)
			{
				// Animates each stripe's opacity up from the 0 set at creation.
				element.Element.AlphaTo(1, 5);
			}
		}

		void changed(double value)
		{
			Commit(value);
		}

		/// <summary>
		/// Each stripe pivots about the middle of its top edge: CenterX is half of the width
		/// Commit(w, h) gave it, and CenterY is 0. The offsets 0, 6 and -6 fan the stripes around
		/// the shared angle.
		/// </summary>
		void Commit(double angle)
		{
			var h = ActualHeight;
			var w = ActualWidth;
			var max = Math.Max(w, h) * 2;
			foreach (var element in elements)
			{
				var a = angle + element.AngleOffset;
				var rt = element.Element.RenderTransform as RotateTransform;
				rt.Angle = a;
				rt.CenterX = max / 2 ;
				rt.CenterY = 0;
			}
		}

		void Commit(double w, double h)
		{
			// The stripes are twice the larger canvas side, so their ends stay outside the clipped
			// area while they rotate.
			var max = Math.Max(w, h) * 2;
			// transform element
			foreach (Border element in this.Children)
			{
				element.Width = max;
				element.Height = h / 3;
				// For an 800×600 canvas with center (0.15, -0.25), each stripe is 1600 wide and
				// 200 high. Left is -400 + 120 = -280 and Top is 300 - 150 = 150.
				SetLeft(element, - (element.Width - w) / 2 + center.X * w);
				SetTop(element, h / 2 + center.Y * h);
			}
		}

		public void Stop()
		{
			// Listeners are notified before the stored animations are disposed; tasks is null if
			// Loaded never ran.
			Stopped.RaiseEvent(this, System.EventArgs.Empty);
			if (tasks != null)
				foreach (IDisposable task in tasks)
				{
					task.Dispose();
				}
		}

		public void Terminate()
		{
			Stop();
		}

		public bool IsColorDodgeLayer
		{
			get { return true; }
		}

		public event EventHandler Stopped;

		#region ILayerAnimation Members

		public UIElement LayerElement
		{
			get { return this; }

		}

		public bool UseFadeInOut
		{
			get { return true; }
		}

		#endregion
	}
}
