/*
 * Implements rubber-band selection on a WPF element. A left-button press records a candidate start
 * point, which an optional predicate may reject. Dragging it more than five units, measured after
 * the layout transform, captures the mouse and marks the gesture active. Further moves resize a
 * shared adorner rectangle and raise preview bound changes. Releasing the button removes the
 * adorner and raises a final non-preview change. The handlers coordinate only through the start
 * point, end point and active flag, which each one reads and resets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;

namespace MineTro.Wpf.Gestures
{
	public class RectangleSelection
	{
		FrameworkElement _Target;
		ScrollViewer _Owner;
		bool _IsEnabled;
		/// <summary>
		/// Null means the last press was rejected by the predicate, or that no press is pending.
		/// </summary>
		Point? _StartPoint;
		Point _EndPoint;
		RectangleSelectionAdorner _Adorner;
		EventHandler<SelectionBoundsChangedEventArgs> _SelectionBoundsChanged;
		EventHandler _SelectionStarted;
		Func<Point, bool> _CanStartRectangleSelection;
		bool _IsActive;

		/// <summary>
		/// Previewing is true for updates raised while dragging and false for the single final
		/// report raised on button release.
		/// </summary>
		public class SelectionBoundsChangedEventArgs : EventArgs
		{
			Rect _SelectionBounds;
			bool _Previewing;

			public SelectionBoundsChangedEventArgs(Rect rect, bool previewing)
			{
				this.SelectionBounds = rect;
				this.Previewing = previewing;
			}

			public Rect SelectionBounds
			{
				get
				{
					return _SelectionBounds;
				}
				protected set { _SelectionBounds = value; }
			}
			public bool Previewing
			{
				get
				{
					return _Previewing;
				}
				protected set { _Previewing = value; }
			}
		}

		public RectangleSelection(FrameworkElement target)
			: this(target, null)
		{
		}

		public RectangleSelection(FrameworkElement target, Func<Point, bool> canStartRectangleSelection)
		{
			this._Target = target;
			this._Owner = target.FindOwnerScrollViewer();
			this.CanStartRectangleSelection = canStartRectangleSelection;
			// Since the backing field starts false, this assignment passes the setter's change
			// check, which subscribes the three mouse handlers.
			this.IsEnabled = true;
			// One adorner is created here and reused, being added to and removed from the adorner
			// layer for each gesture.
			this._Adorner = new RectangleSelectionAdorner(_Target);
		}

		Func<Point, bool> CanStartRectangleSelection
		{
			get { return _CanStartRectangleSelection; }
			set { _CanStartRectangleSelection = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="RectangleSelection"/> is enabled.
		/// Si is enabled, then the mouse events are listen to call left-button, move and left-button up.
		/// Rectangle selection starts on left-button down, if left-button moves more than five pixels, the mouse will be captured and the rectangle selection updated according to the movement. 
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is enabled; otherwise, <c>false</c>.
		/// </value>
		public bool IsEnabled
		{
			get
			{
				return _IsEnabled;
			}
			set
			{
				// The change check keeps handlers from being subscribed twice or unsubscribed when
				// they were never added.
				if (value != this._IsEnabled)
				{
					this._IsEnabled = value;
					if (this._IsEnabled)
					{
						_Target.MouseLeftButtonDown += HandleMouseLeftButtonDown;
						_Target.MouseLeftButtonUp += HandleMouseLeftButtonUp;
						_Target.MouseMove += HandleMouseMove;
					}
					else
					{
						_Target.MouseLeftButtonDown -= HandleMouseLeftButtonDown;
						_Target.MouseLeftButtonUp -= HandleMouseLeftButtonUp;
						_Target.MouseMove -= HandleMouseMove;
						// Disabling mid-drag ends the gesture and removes the adorner, but no
						// final non-preview change is raised.
						if (_IsActive)
						{
							_IsActive = false;
							_Target.ReleaseMouseCapture();
							UpdateSelection();
						}
						_StartPoint = null;
					}
				}
			}
		}

		public bool IsActive
		{
			get { return _IsActive; }
		}

		void HandleMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				var p = e.GetPosition(_Target);
				_EndPoint = p;
				// A drag starts only if no gesture is active, the press was accepted and no other
				// element holds capture; otherwise the else branch redraws, which merely removes
				// the adorner when inactive.
				if (!_IsActive && _StartPoint.HasValue && Mouse.Captured == null)
				{
					// With a scale of 2, a 3-unit drag becomes 6 units here and starts the
					// selection.
					var delta = _Target.LayoutTransform.Transform(_EndPoint) - _Target.LayoutTransform.Transform(_StartPoint.Value);
					if (delta.Length > 5)
					{
						_Target.CaptureMouse();
						_IsActive = true;
						// While active, this handler recaptures the mouse if capture is lost. On
						// the first capture change after the gesture ends, it unsubscribes itself.
						DependencyPropertyChangedEventHandler changed = null;
						changed = delegate
						{
							if (_IsActive)
							{
								if (!this._Target.IsMouseCaptured)
									this._Target.CaptureMouse();
							}
							else
								this._Target.IsMouseCapturedChanged -= changed;
						};
						_Target.IsMouseCapturedChanged += changed;
						ExtensionMethods.RaiseEvent(_SelectionStarted, this, EventArgs.Empty);
						UpdateSelection();
					}
				}
				else
					UpdateSelection();
			}
		}

		public Rect SelectionBounds
		{
			get
			{
				if (_Adorner == null)
					return Rect.Empty;
				return _Adorner.Bounds;
			}
		}

		public event EventHandler<SelectionBoundsChangedEventArgs> SelectionBoundsChanged
		{
			add { _SelectionBoundsChanged += value; }
			remove { _SelectionBoundsChanged -= value; }
		}

		public event EventHandler SelectionStarted
		{
			add { _SelectionStarted += value; }
			remove { _SelectionStarted -= value; }
		}

		protected virtual void OnSelectionBoundsChanged(bool previewing)
		{
			if (_SelectionBoundsChanged != null)
				_SelectionBoundsChanged(this, new SelectionBoundsChangedEventArgs(this.SelectionBounds, previewing));
		}

		void UpdateSelection()
		{
			AdornerLayer layer = AdornerLayer.GetAdornerLayer(_Target);
			if (_IsActive)
			{
				var adorners = layer.GetAdorners(_Target);
				// The check stops the adorner from being added again on every mouse move.
				if (adorners == null || !adorners.Contains(this._Adorner))
					layer.Add(this._Adorner);
			}
			else
			{
				var adorners = layer.GetAdorners(_Target);
				if (adorners != null && adorners.Contains(this._Adorner))
					layer.Remove(this._Adorner);
				return;
			}

			if (!_StartPoint.HasValue)
				_Adorner.Bounds = Rect.Empty;
			else
				_Adorner.Bounds = new Rect(_StartPoint.Value, _EndPoint);
			OnSelectionBoundsChanged(true);
		}

		void HandleMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_IsActive)
			{
				// The flag is cleared before releasing capture, so the capture-change handler does
				// not recapture and instead removes itself.
				_IsActive = false;
				_Target.ReleaseMouseCapture();
				UpdateSelection();
				// The reported bounds come from the adorner, which still holds the last drag
				// rectangle because UpdateSelection returns before changing them when inactive.
				OnSelectionBoundsChanged(false);
			}
			_StartPoint = null;
		}

		void HandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var p = e.GetPosition(_Target);
			// Allow extensions to control capturing by providing
			// a predicate to ignore start-points
			if (CanStartRectangleSelection == null || CanStartRectangleSelection(p))
				_StartPoint = p;
			else
				_StartPoint = null;
			_IsActive = false;
		}
	}

	static class ExtScroll
	{
		/// <summary>
		/// First uses the element's own ScrollOwner if it implements IScrollInfo. Otherwise it
		/// walks the Parent chain, stopping at the first ancestor with a ScrollOwner or the first
		/// ScrollViewer, and returns null if none is found.
		/// </summary>
		public static ScrollViewer FindOwnerScrollViewer(this FrameworkElement element)
		{
			ScrollViewer ownerScrollViewer = null;
			var scrollInfo = element as IScrollInfo;
			if (scrollInfo != null)
				ownerScrollViewer = scrollInfo.ScrollOwner;
			if (ownerScrollViewer != null)
				return ownerScrollViewer;
			// if element is part of a control, then go for any scroll viewer from visual hierarchy
			for (var p = element.Parent as FrameworkElement; p != null; p = p.Parent as FrameworkElement)
			{
				if (p is IScrollInfo && (p as IScrollInfo).ScrollOwner != null)
				{
					ownerScrollViewer = (p as IScrollInfo).ScrollOwner;
					break;
				}
				else if (p is ScrollViewer)
				{
					ownerScrollViewer = p as ScrollViewer;
					break;
				}
			}
			return ownerScrollViewer;
		}
	}


}
