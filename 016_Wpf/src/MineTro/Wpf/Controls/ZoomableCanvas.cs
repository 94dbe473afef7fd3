using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MineTro.Wpf.Animation;
using System;
using System.Diagnostics;
using System.Linq;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// Can be used to display content that is larger than the viewport. You can enable zooming and programatically scroll the viewport.
    /// There are 3 ways to scroll the viewport:
    /// * By panning the mouse (one-finger pan on touchscreen)
    /// * By zooming (press L or R while dragging the mouse in Visio, zoom in or out by scrolling the mousewheel in everywhere, pinch zoom on touchscreen)
    /// * By scrolling (dragging the scrollbar in Visio, zooming out by scrolling on the mousewheel and holding ctrl in Word).
    /// 
    /// When zooming (or rather when scaling the ViewportCanvas), the following are true:
    /// * If the Viewport-area center stays the same, the zoom value is not changed
    ///    * Resize window
    ///    * Zooming the mouse+L or mouse+R
    /// * If the "focus point" stays the same, the zoom factor changes
    ///    * Zooming with the mouse wheel on the ViewportCanvas
    ///    * Zooming by pinching the screen
    /// * If the Viewport-area size stays the same, the zoom factor changes (the zoom factor is also automatically included in the canvas size property)
    ///    * Zooming with the mouse wheel on the scrollviewer
    ///    * Zooming by scrolling outside the viewport (in Word, holding ctrl while scrolling)
    /// * When a selection is dragged and the mouse goes outside of the Viewport, the viewport and selection is being moved too.
    ///   This makes it possible make a selection bigger that the viewport, something that otherwise isn't possible
    ///   
    ///  Distances and sizes can always be calculated up to two decimals with zoom=1
    /// </summary>
    public partial class ZoomableCanvas : XCanvas
    {
        public static readonly DependencyProperty KeepViewportStableProperty =
            DependencyProperty.Register("KeepViewportStable", typeof (bool), typeof (ZoomableCanvas), new UIPropertyMetadata(true));

        public static readonly DependencyProperty ZoomFactorProperty =
            DependencyProperty.Register("ZoomFactor", typeof (double), typeof (ZoomableCanvas),
                                        new UIPropertyMetadata(1.0, ZoomFactorPropertyChanged, CoerceZoomFactor));

        public static readonly DependencyProperty MaxZoomFactorProperty =
            DependencyProperty.Register("MaxZoomFactor", typeof (double), typeof (ZoomableCanvas),
                                        new UIPropertyMetadata(Double.PositiveInfinity));

        public static readonly DependencyProperty MinZoomFactorProperty =
            DependencyProperty.Register("MinZoomFactor", typeof (double), typeof (ZoomableCanvas),
                                        new UIPropertyMetadata(Double.NegativeInfinity));

        public static readonly DependencyProperty ViewportXOffsetProperty =
            DependencyProperty.Register("ViewportXOffset", typeof (double), typeof (ZoomableCanvas));

        public static readonly DependencyProperty ViewportYOffsetProperty =
            DependencyProperty.Register("ViewportYOffset", typeof (double), typeof (ZoomableCanvas));

        private bool shouldNotifySizeChanged;
        private Vector sizeChangeAfterRenderScrollCorrection;
        private ScaleTransform scaleTransform;
        private ScrollViewer scrollViewer;
        private EventHandler zoomFactorChanged;

        static ZoomableCanvas()
        {
            FocusableProperty.OverrideMetadata(typeof (ZoomableCanvas), new FrameworkPropertyMetadata(true));
        }

        public ZoomableCanvas()
        {
            this.scaleTransform = new ScaleTransform(this.ZoomFactor, this.ZoomFactor);

            var transformGroup=new TransformGroup();
            transformGroup.Children.Add(this.scaleTransform);
            this.LayoutTransform = transformGroup;
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            //Find the closest ScrollViewer and register for SizeChanged on it
            ScrollViewer scrollViewer = null;
            var parent = (FrameworkElement) this;

            do
            {
                if (parent is IScrollInfo)
                {
                    scrollViewer = (parent as IScrollInfo).ScrollOwner;

                    if (scrollViewer == null && parent is ScrollViewer)
                        scrollViewer = parent as ScrollViewer;
                    break;
                }
            } while ((parent = parent.Parent as FrameworkElement) != null);

            if (this.scrollViewer != null)
                this.scrollViewer.SizeChanged -= this.scrollViewer_SizeChanged;

            this.scrollViewer = scrollViewer;

            if (this.scrollViewer != null)
                this.scrollViewer.SizeChanged += this.scrollViewer_SizeChanged;
        }

        public bool KeepViewportStable
        {
            get { return (bool) this.GetValue(KeepViewportStableProperty); }
            set { this.SetValue(KeepViewportStableProperty, value); }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Center the viewport around the center if KeepViewportStable is set
            if (KeepViewportStable && this.scrollViewer != null)
            {
                var oldSize = sizeInfo.PreviousSize;
                var newSize = sizeInfo.NewSize;
                if (oldSize.Width == 0 || oldSize.Height == 0)
                    return;

                var changeInAreaD = newSize.ToPoint() - oldSize.ToPoint();

                changeInAreaD = Vector.Divide(changeInAreaD, 2);
                var transformScale = this.LayoutTransform.Transform(new Point(1.0, 1.0));
                var scaledChange = new Vector(changeInAreaD.X*transformScale.X, changeInAreaD.Y*transformScale.Y);

                if (scaledChange.X != 0 || scaledChange.Y != 0)
                {
                    if (this.scrollViewer.CanScrollBy(scaledChange))
                        this.scrollViewer.ScrollBy(scaledChange);
                    else
                    {
                        this.sizeChangeAfterRenderScrollCorrection += scaledChange;

                        this.AdjustScrollAfterPaint();
                    }
                }
            }
        }

        private void AdjustScrollAfterPaint()
        {
            if (shouldNotifySizeChanged)
                return;

            shouldNotifySizeChanged = true;

            this.Dispatcher.BeginInvoke(
                new Action(this.Adjust), DispatcherPriority.Render, null);
        }

        protected ScrollViewer ScrollViewer
        {
            get { return this.scrollViewer; }
        }

        public double ZoomFactor
        {
            get { return (double) this.GetValue(ZoomFactorProperty); }
            set { this.SetValue(ZoomFactorProperty, value); }
        }

        private static void ZoomFactorPropertyChanged(
            object d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ZoomableCanvas)
                (d as ZoomableCanvas).OnZoomFactorChanged(
                    (double) e.OldValue, (double) e.NewValue);
        }
        private static object CoerceZoomFactor(DependencyObject d, object baseValue)
        {
            var zoomFactor = (double) baseValue;
            return zoomFactor.Clamp((double) d.GetValue(MinZoomFactorProperty), (double) d.GetValue(MaxZoomFactorProperty));
        }
        protected virtual void OnZoomFactorChanged(double oldValue, double newValue)
        {
            this.scaleTransform.ScaleX = this.scaleTransform.ScaleY = newValue;
            if (zoomFactorChanged != null)
                zoomFactorChanged(this, EventArgs.Empty);
        }

        public event EventHandler ZoomFactorChanged
        {
            add { this.zoomFactorChanged += value; }
            remove { this.zoomFactorChanged -= value; }
        }

        /// <summary>
        /// The largest value that <see cref="ZoomFactorProperty"/> can be set to
        /// </summary>
        public double MaxZoomFactor
        {
            get { return (double) this.GetValue(MaxZoomFactorProperty); }
            set { this.SetValue(MaxZoomFactorProperty, value); }
        }

        /// <summary>
        /// The smallest value that <see cref="ZoomFactorProperty"/> can be set to
        /// </summary>
        public double MinZoomFactor
        {
            get { return (double) this.GetValue(MinZoomFactorProperty); }
            set { this.SetValue(MinZoomFactorProperty, value); }
        }

        public void ScrollBy(Vector offset)
        {
            if (this.scrollViewer == null)
                return;

            this.scrollViewer.ScrollBy(offset);
        }

        public void CenterInView(UIElement child)
        {
            var fe = child as FrameworkElement;

            if (fe == null)
                return;

            var childCenter = GetLocation(child, new Size(ActualWidth, ActualHeight));
            childCenter += new Vector(fe.ActualWidth / 2, fe.ActualHeight / 2);
            var viewport = Viewport;
            var width = viewport.Width / this.ZoomFactor - 1;
            var height = viewport.Height / this.ZoomFactor - 1;

            var rect = new Rect(childCenter.X - width / 2, childCenter.Y - height / 2, width, height);

            MakeVisible(rect);
        }

        public void MakeVisible(Rect rect)
        {
            MakeVisible(rect, true);
        }

        public void MakeVisible(Rect rect, bool enableZoomOut, double animationDurationInSeconds = .3)
        {
            if (this.scrollViewer == null)
                return;

            this.TransitionToViewport(rect, Equations.ExpoEaseOut,
                TimeSpan.FromSeconds(animationDurationInSeconds), enableZoomOut, false);
        }

        public void TransitionToViewport(Rect rect, Equations easingMethod, TimeSpan duration, bool enableZoomOut, bool enableZoomIn)
        {
            TransitionToViewport(rect, easingMethod, duration, enableZoomOut, enableZoomIn, null, null, null);
        }

        /// <summary>
        /// Calculates the need to change the zoom / viewport to show the target rect
        /// </summary>
        /// <param name="rect">The target rect in Viewport coordinates</param>
        /// <param name="enableZoomOut">If zoomOut is allowed</param>
        /// <param name="enableZoomIn">If zoomIn is allowed</param>
        /// <param name="translate">the needed translation</param>
        /// <param name="scaleChange">hte needed scale change</param>
        public void CalculateViewportChange(Rect rect, bool enableZoomOut, bool enableZoomIn, out Vector translate, out double scaleChange, double? minZoomFactor = null, double? maxZoomFactor = null, bool centerTargetRect = false)
        {
            var oldXOffset = this.ZoomFactor;
            var oldYOffset = this.ZoomFactor;
            rect.Scale(oldXOffset, oldYOffset);

            var viewport = this.Viewport;
            var center = viewport.GetCenter();

            // ok - found a bug that makes it freak out!
            viewport.Width = Math.Round(viewport.Width, 9);
            viewport.Height = Math.Round(viewport.Height, 9);
            rect.Width = Math.Round(rect.Width, 9);
            rect.Height = Math.Round(rect.Height, 9);

            var zoomFactor = this.ZoomFactor;

            if (enableZoomOut || enableZoomIn) // First scale to make sure that the target rect width can be shown
            {
                var zoomChange = 0d;

                if (enableZoomOut)
                {
                    if (viewport.Width < rect.Width) // To show the whole rect, it is
                        zoomChange = viewport.Width/rect.Width;
                    if (viewport.Height < rect.Height)
                        zoomChange = zoomChange == 0 ? viewport.Height/rect.Height : Math.Min(viewport.Height/rect.Height, zoomChange);

                    if (zoomChange >= 1 || zoomChange < 0)
                        zoomChange = 0;
                }

                if (zoomChange == 0 && enableZoomIn)
                {
                    if (viewport.Width > rect.Width && viewport.Height > rect.Height)
                    {
                        var w = viewport.Width/rect.Width;
                        var h = viewport.Height/rect.Height;
                        zoomChange = Math.Min(w, h);
                        if (zoomChange <= 1 || zoomChange < 0)
                            zoomChange = 0;
                    }
                }

                if (zoomChange != 0)
                {
                    zoomChange = zoomChange*this.ZoomFactor;
                    zoomFactor = zoomChange.Clamp(minZoomFactor ?? 0.0, maxZoomFactor ?? double.PositiveInfinity);
                    zoomChange = zoomFactor /this.ZoomFactor;
                    viewport = new Rect(center.X*zoomChange - viewport.Width/2, center.Y*zoomChange - viewport.Height/2,
                                    viewport.Width, viewport.Height);
                    center = viewport.GetCenter();

                    // To "cut off" the microscopic values that can be cut and cause the freak out
                    rect.Scale(zoomChange, zoomChange);
                    viewport.Width = Math.Round(viewport.Width, 9);
                    viewport.Height = Math.Round(viewport.Height, 9);
                    rect.Width = Math.Round(rect.Width, 9);
                    rect.Height = Math.Round(rect.Height, 9);
                }
            }

            var remainingXChange = 0D;
            var remainingYChange = 0D;

            if (centerTargetRect && rect.Width <= viewport.Width && rect.Height <= viewport.Height)
            {
                var targetX = rect.X - (viewport.Width - rect.Width)/2;
                var targetY = rect.Y - (viewport.Height - rect.Height)/2;

                remainingXChange = -(viewport.X - targetX);
                remainingYChange = -(viewport.Y - targetY);
            } else if (!rect.Contains(viewport))
            {
                if (viewport.X > rect.X)
                    remainingXChange = rect.X - viewport.X;
                if (viewport.Right < rect.Right)
                    remainingXChange = rect.Right - viewport.Right;
                if (viewport.Y > rect.Y)
                    remainingYChange = rect.Y - viewport.Y;
                if (viewport.Bottom < rect.Bottom)
                    remainingYChange = rect.Bottom - viewport.Bottom;
            }

            // Calculate translation
            translate = new Vector(center.X + remainingXChange - viewport.Width/2 - this.scrollViewer.HorizontalOffset,
                                center.Y + remainingYChange - viewport.Height/2 - this.scrollViewer.VerticalOffset);
            
            // Calculate the zoom factor change
            scaleChange = zoomFactor - this.ZoomFactor;
        }

        public void TransitionToViewport(Rect rect, Equations easingMethod, TimeSpan duration, bool enableZoomOut, bool enableZoomIn, Action transitionCompleteCallback, double? minZoomFactor = null, double? maxZoomFactor = null, bool centerTargetRect = false)
        {
            if (this.scrollViewer == null)
                return;

            StopViewportTransition();

            Vector translate;
            double scaleChange;
            CalculateViewportChange(rect, enableZoomOut, enableZoomIn, out translate, out scaleChange, minZoomFactor, maxZoomFactor, centerTargetRect);

            var zoomFactor = this.ZoomFactor + scaleChange;

            // Animate the scaling (if changed)
            if (zoomFactor != this.ZoomFactor)
            {
                var zoomAnimation = new PennerDoubleAnimation(easingMethod,
                    ZoomFactor, zoomFactor, new Duration(duration));
                this.BeginAnimation(ZoomFactorProperty, zoomAnimation);
            }

            // Animate the translation
            var xOffset = this.scrollViewer.HorizontalOffset + translate.X;
            var yOffset = this.scrollViewer.VerticalOffset + translate.Y;


            var xAnimation =
                new PennerDoubleAnimation(easingMethod, this.scrollViewer.HorizontalOffset, xOffset, new Duration(duration));
            this.BeginAnimation(ViewportXOffsetProperty, xAnimation);

            var yAnimation = (PennerDoubleAnimation)xAnimation.Clone();
            yAnimation.From = this.scrollViewer.VerticalOffset;
            yAnimation.To = yOffset;
            if (transitionCompleteCallback != null)
            {
                EventHandler completed = null;
                completed = delegate
                {
                    transitionCompleteCallback();
                    yAnimation.Completed -= completed;
                };
                yAnimation.Completed += completed;
            }

            this.BeginAnimation(ViewportYOffsetProperty, yAnimation);
        }

        public void StopViewportTransition()
        {
            var zoomFactor = this.ZoomFactor;
            this.BeginAnimation(ZoomFactorProperty, null);
            this.BeginAnimation(ViewportXOffsetProperty, null);
            this.BeginAnimation(ViewportYOffsetProperty, null);
            this.ZoomFactor = zoomFactor;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            switch (e.Property.Name)
            {
                case "ViewportXOffset":
                    if (scrollViewer != null)
                        scrollViewer.ScrollToHorizontalOffset((double) e.NewValue);
                    else
                    {
                        if (Debugger.IsAttached)
                            Debugger.Break();
                        return;
                    }
                    break;
                case "ViewportYOffset":
                    if (scrollViewer != null)
                        scrollViewer.ScrollToVerticalOffset((double) e.NewValue);
                    else
                    {
                        if (Debugger.IsAttached)
                            Debugger.Break();
                        return;
                    }
                    break;
            }


            switch (e.Property.Name)
            {
                case "MaxZoomFactor":
                case "MinZoomFactor":
                    this.CoerceValue(ZoomFactorProperty);
                        break;
            }
        }

        public void CenterViewport(Point center)
        {
            if (this.scrollViewer == null)
                return;

            this.scrollViewer.UpdateLayout();
            var viewport = Viewport;
            var x = center.X - viewport.Width/2;
            var y = center.Y - viewport.Height/2;

            this.scrollViewer.ScrollToHorizontalOffset(x);
            this.scrollViewer.ScrollToVerticalOffset(y);
        }

        /// <summary>
        /// The current scroll status, in zoomed coordinates.
        /// When the ZoomLevel is 100%, one zoomcoordinate = 1 pixel.
        /// All shown children (even those that are larger than the Viewport) are visible at the 100% zoom-level.
        /// </summary>
        public Rect Viewport
        {
            get { 
                if (this.scrollViewer == null)
                    return new Rect(0, 0, this.ActualWidth, this.ActualHeight);

                return this.scrollViewer.Viewport();
            }
        }

        private void Adjust()
        {
            //Corrects sizeChanges caused by re-rendering
            this.scrollViewer.ScrollBy(sizeChangeAfterRenderScrollCorrection);
            this.sizeChangeAfterRenderScrollCorrection = new Vector(0, 0);
            this.shouldNotifySizeChanged = false;
        }
    }
}
