/*
 * Resize adorner that puts eight drag thumbs on the edges and corners of the adorned element and
 * turns thumb drags into proposed sizes. A thumb's DragDelta builds a new width and height from
 * the target's desired size plus the drag change, clamped to the thumb's own size. OnResize then
 * raises OnSetSize with the old and new size; the adorner changes no sizes itself. Drag start and
 * end are re-raised as ResizeStarted and ResizeCompleted. With IsFadingEnabled, mouse enter and
 * leave on the target or the adorner bind opacity to the target or fade the adorner out.
 */
namespace MineTro.Gui.View.ShapeElement.Resizer
{
	using MineTro.Gui.Adorners;
	using MineTro.Utils.Logging;
	using MineTro.Wpf.Animation;
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls.Primitives;
	using System.Windows.Data;
	using System.Windows.Input;
	using System.Windows.Media;

	public class TopicResizer : NMAdorner
	{
		#region Event resizer
		public enum Location
		{
			North, South, East, West, NorthEast, NorthWest, SouthEast, SouthWest
		}

		public delegate void OnResizeHandler(Location thumb, Size oldSize, Size newSize);

		public event OnResizeHandler OnSetSize;

		#endregion

		protected FrameworkElement Target { get; set; }
		/// <summary>
		/// Every Thumb child must be a key here: ArrangeOverride looks up each one, and the indexer
		/// throws for a missing key.
		/// </summary>
		protected Dictionary<Thumb, Location> _thumbs = new Dictionary<Thumb, Location>();

		public TopicResizer(UIElement adornedTarget)
			: base(adornedTarget)
		{
			// Corner drags use the free width and height by default; setting IgnoreAspectRatio to
			// false makes width follow height.
			this.IgnoreAspectRatio = true;
			this.Target = adornedTarget as FrameworkElement;
			// The thumbs must exist before the loop below, which wires events only to thumbs
			// already in _thumbs; CreateThumbs is virtual and runs inside the constructor.
			this.CreateThumbs();
			foreach (Thumb aThumb in _thumbs.Keys)
			{
				aThumb.DragDelta += this.OnDragDelta;
				aThumb.DragStarted += this.OnThumbDragStarted;
				aThumb.DragCompleted += this.OnThumbDragCompleted;
			}
		}

		protected virtual void CreateThumbs()
		{
			// One thumb per Location value, so eight thumbs, added as visual children in enum
			// order.
			foreach (Location aLocation in Enum.GetValues(typeof(Location)))
			{
				Thumb aNewThumb = this.CreateThumb(aLocation);
				this.AddVisual(aNewThumb);
				_thumbs.Add(aNewThumb, aLocation);
			}
		}

		/// <summary>
		/// Linear search over the keys; returns null when no thumb has that location.
		/// </summary>
		public Thumb GetThumb(Location location)
		{
			foreach (Thumb thumb in _thumbs.Keys)
				if (_thumbs[thumb] == location)
					return thumb;
			return null;
		}

		public Location GetLocation(Thumb thumb)
		{
			return _thumbs[thumb];
		}

		private void OnThumbDragCompleted(object e, DragCompletedEventArgs o)
		{
			OnResizeCompleted(e);
		}

		private void OnThumbDragStarted(object e, DragStartedEventArgs o)
		{
			OnResizeStarted(e);
		}


		public event EventHandler ResizeStarted;

		public event EventHandler ResizeCompleted;

		protected virtual void OnResizeStarted(object sender)
		{
			if (this.ResizeStarted != null)
				ResizeStarted(sender, EventArgs.Empty);
		}

		protected virtual void OnResizeCompleted(object sender)
		{
			if (this.ResizeCompleted != null)
				ResizeCompleted(sender, EventArgs.Empty);
		}

		public static readonly DependencyProperty IsDefaultProperty =
			DependencyProperty.Register("IsDefaultWidth", typeof (bool), typeof (TopicResizer),
			                            new UIPropertyMetadata(true));

		public static readonly DependencyProperty IsDefaultHeightProperty =
			DependencyProperty.Register("IsDefaultHeight", typeof (bool), typeof (TopicResizer),
			                            new UIPropertyMetadata(true));

		private bool _isFadingEnabled = false;

		public bool IsFadingEnabled
		{
			get { return _isFadingEnabled; }
			set
			{
				// Removing the handler before adding it keeps at most one IsVisibleChanged
				// subscription, however often this is set. Turning fading off drops the mouse
				// handlers but leaves the current opacity as it is.
				_isFadingEnabled = value;
				this.IsVisibleChanged -= OnIsVisibleChanged;
				if (_isFadingEnabled)
					this.IsVisibleChanged += OnIsVisibleChanged;
				else
					this.UnBindMouseMovementMonitor();
			}
		}

		private void UnBindMouseMovementMonitor()
		{
			this.Target.MouseEnter -= OnMouseEnter;
			this.MouseEnter -= OnMouseEnter;
			this.Target.MouseLeave -= OnMouseLeave;
			this.MouseLeave -= OnMouseLeave;
		}

		private void BindMouseMovementMonitor()
		{
			// MouseEnter will not fire when the pointer is already over the target or the adorner,
			// so opacity is bound at once in that case.
			if (this.Target.IsMouseOver || this.IsMouseOver)
				this.BindOpacityToTarget();
			this.Target.MouseEnter += OnMouseEnter;
			this.MouseEnter += OnMouseEnter;
			this.Target.MouseLeave += OnMouseLeave;
			this.MouseLeave += OnMouseLeave;
		}

		private void OnMouseEnter(object e, MouseEventArgs o)
		{
			BindOpacityToTarget();
		}

		private void OnMouseLeave(object e, MouseEventArgs o)
		{
			FadeOut();
		}

		protected void BindOpacityToTarget()
		{
			// A running animation takes precedence over a binding on Opacity, so any fade is
			// cleared first or the binding would stay masked under it.
			this.BeginAnimation(OpacityProperty, null);
			this.SetBinding(OpacityProperty, new Binding
			{
				Source = this.Target,
				Path = new PropertyPath("Opacity"),
				Converter = new MinimumConverter(),
				ConverterParameter = 0.8
			});
		}

		private void FadeOut()
		{
			if (this.Visibility != Visibility.Visible)
				return;
			// Leaving the target for the adorner, or the reverse, fires MouseLeave while the
			// pointer is still over the other one, so no fade starts then.
			if (Target.IsMouseOver || this.IsMouseOver)
				return;
			TimeSpan aDuration = TimeSpan.FromSeconds(0.5);
			// Animates from the current opacity to 0 over half a second, so a restarted fade
			// continues from wherever it is.
			var aFadeOutAnimation =
				new PennerDoubleAnimation(Equations.CircEaseInOut, Opacity, 0.0, new Duration(aDuration));
			BeginAnimation(OpacityProperty, null);
			BeginAnimation(OpacityProperty, aFadeOutAnimation);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			// Thumbs are centred on the edges and corners of the target's actual size, each at the
			// adorner's desired size. Example: a 100x60 target with an 8x8 desired size puts North
			// at (46, -4), SouthEast at (96, 56) and West at (-4, 26).
			var actual = new Size(this.Target.ActualWidth, this.Target.ActualHeight);
			var desired = this.DesiredSize;
			var width = desired.Width;
			var height = desired.Height;
			var point = new Point();
			var s = new Size(width, height);
			foreach (Visual anAdornedVisual in this.VisualChildren)
			{
				Thumb aThumb = anAdornedVisual as Thumb;
				if (aThumb == null)
					continue;
				var key = _thumbs[aThumb];
				switch (key)
				{
					case TopicResizer.Location.North:
						point = new Point(actual.Width / 2d - (width / 2.0), -height / 2.0);
						break;
					case TopicResizer.Location.South:
						point = new Point(actual.Width / 2d - (width / 2.0), (actual.Height) - (height / 2.0));
						break;
					case TopicResizer.Location.East:
						point = new Point(actual.Width - (width / 2.0), actual.Height / 2.0 - (height / 2.0));
						break;
					case TopicResizer.Location.West:
						point = new Point(-(width / 2.0), actual.Height / 2.0 - (height / 2.0));
						break;
					case TopicResizer.Location.NorthEast:
						point = new Point(actual.Width - width / 2.0, -height / 2.0);
						break;
					case TopicResizer.Location.NorthWest:
						point = new Point(-(width / 2.0), -(height / 2.0));
						break;
					case TopicResizer.Location.SouthEast:
						point = new Point(actual.Width - (width / 2.0), (actual.Height) - (height / 2.0));
						break;
					case TopicResizer.Location.SouthWest:
						point = new Point(-(width / 2.0), (actual.Height) - (height / 2.0));
						break;
					default:
						break;
				}
				aThumb.Arrange(new Rect(point, s));
			}
			return finalSize;
		}

		public bool IgnoreAspectRatio { get; set; }
		private void OnDragDelta(object e, DragDeltaEventArgs o)
		{
			var aThumb = e as Thumb;
			// The body runs at most once: it returns for a sender not in _thumbs and otherwise
			// breaks after OnResize.
			while (aThumb != null)
			{
				Thumb dragger = aThumb;
				while (!_thumbs.ContainsKey(dragger))
					return;
				// The old size and the ratio come from the adorner's actual size, while each moved
				// dimension starts from the target's desired size. A dimension the thumb does not
				// move keeps the adorner's actual value.
				var aTargetRatio = this.ActualWidth / this.ActualHeight;
				double ratio = aTargetRatio;
				Size actual = new Size(this.ActualWidth, this.ActualHeight);
				double width = actual.Width;
				double height = actual.Height;
				switch (_thumbs[dragger])
				{
					// North and West subtract the change because dragging up or left grows the
					// element. Example: desired height 60 with VerticalChange -10 gives 70; a
					// result below the thumb's own height is clamped to that height.
					case Location.North:
						height = Math.Max(Target.DesiredSize.Height - o.VerticalChange, dragger.DesiredSize.Height);
						break;
					case Location.South:
						height = Math.Max(Target.DesiredSize.Height + o.VerticalChange, dragger.DesiredSize.Height);
						break;
					case Location.East:
						width = Math.Max(Target.DesiredSize.Width + o.HorizontalChange, dragger.DesiredSize.Width);
						break;
					case Location.West:
						width = Math.Max(Target.DesiredSize.Width - o.HorizontalChange, dragger.DesiredSize.Width);
						break;
					case Location.NorthEast:
						height = Math.Max(Target.DesiredSize.Height - o.VerticalChange, dragger.DesiredSize.Height);
						// With IgnoreAspectRatio false, width follows the new height at the
						// adorner's ratio, and the horizontal change is ignored: 100x50 gives
						// ratio 2, so a height of 70 yields a width of 140.
						width = (IgnoreAspectRatio == false) ? ratio * height : Math.Max(Target.DesiredSize.Width + o.HorizontalChange , dragger.DesiredSize.Width);
						break;
					case Location.NorthWest:
						height = Math.Max(Target.DesiredSize.Height - o.VerticalChange, dragger.DesiredSize.Height);
						width = (IgnoreAspectRatio == false) ? ratio * height : Math.Max(Target.DesiredSize.Width - o.HorizontalChange, dragger.DesiredSize.Width);
						break;
					case Location.SouthEast:
						height = Math.Max(o.VerticalChange + Target.DesiredSize.Height, dragger.DesiredSize.Height);
						width = (IgnoreAspectRatio == false) ? ratio * height : Math.Max(Target.DesiredSize.Width + o.HorizontalChange, dragger.DesiredSize.Width);
						break;
					case Location.SouthWest:
						height = Math.Max(o.VerticalChange + Target.DesiredSize.Height, dragger.DesiredSize.Height);
						width = (IgnoreAspectRatio == false) ? ratio * height : Math.Max(Target.DesiredSize.Width - o.HorizontalChange, dragger.DesiredSize.Width);
						break;
					default:
						break;
				}
				this.OnResize(this._thumbs[dragger], actual, new Size(width, height));
				break;
			}
		}

		protected virtual void OnResize(Location thumb, Size oldSize, Size newSize)
		{
			// Raises nothing when the proposed size equals the adorner's actual size.
			if (oldSize == newSize)
				return;
			if (this.OnSetSize != null)
				this.OnSetSize(thumb, oldSize, newSize);
		}

		private Thumb CreateThumb(Location e)
		{
			// Size, brush and opacity are local values, so setters in the applied style cannot
			// override those properties.
			Thumb aThumb = new Thumb
			{
				Cursor = this.GetCursor(e),
				Height = 8.0,
				Width = 8.0,
				Background = new SolidColorBrush(Colors.MediumBlue),
				DataContext = this,
				Style = this.GetStyle(e),
				Opacity = 0.8
			};
			return aThumb;
		}

		private Cursor GetCursor(Location e)
		{
			switch (e)
			{
				case Location.North:
				case Location.South:
					return Cursors.SizeNS;
				case Location.East:
				case Location.West:
					return Cursors.SizeWE;
				case Location.NorthWest:
				case Location.SouthEast:
					return Cursors.SizeNWSE;
				case Location.NorthEast:
				case Location.SouthWest:
					return Cursors.SizeNESW;
				default:
					// An unknown value is logged and falls back to the arrow cursor.
					Logger.Shared.Log(LogSeverity.Error, "Location is invalid: ", e);
					break;
			}
			return Cursors.Arrow;
		}

		private Style GetStyle(Location e)
		{
			// FindResource throws when a key is missing from the application's resources, so all
			// three styles must be defined before a resizer is created.
			if (e.IsEqualToAny(Location.North, Location.South))
				return Application.Current.FindResource("dragHandle") as Style;
			if (e.IsEqualToAny(Location.East, Location.West))
				return Application.Current.FindResource("dragHandleVerticle") as Style;
			return Application.Current.FindResource("dragHandleDiagonal") as Style;
		}

		private void FixSize(FrameworkElement e)
		{
			if (double.IsNaN(e.Width))
				e.Width = e.DesiredSize.Width;
			if (double.IsNaN(e.Height))
				e.Height = e.DesiredSize.Height;
		}

		public bool IsDefaultWidth
		{
			get { return (bool)GetValue(IsDefaultProperty); }
			set { SetValue(IsDefaultProperty, value); }
		}

		public bool IsDefaultHeight
		{
			get { return (bool)GetValue(IsDefaultHeightProperty); }
			set { SetValue(IsDefaultHeightProperty, value); }
		}

		public override void Dispose()
		{
			// Base disposal leaves the layer and drops the size handler. The thumb and mouse
			// handlers are then detached, and removing a handler that was never added does
			// nothing.
			base.Dispose();
			foreach (Thumb aThumb in _thumbs.Keys)
			{
				aThumb.DragDelta -= this.OnDragDelta;
				aThumb.DragStarted -= this.OnThumbDragStarted;
				aThumb.DragCompleted -= this.OnThumbDragCompleted;
			}
			this.UnBindMouseMovementMonitor();
		}

		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Handlers are dropped first so that repeated visibility changes never stack
			// duplicates; they are bound again only while Visible.
			this.UnBindMouseMovementMonitor();
			if (Visibility == Visibility.Visible)
				this.BindMouseMovementMonitor();
		}
	}
}
