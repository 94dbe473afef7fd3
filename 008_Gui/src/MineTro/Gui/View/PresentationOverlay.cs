/*
 * Draws a highlight over a MapVisual around a set of topics, either as a blurred fog covering
 * everything except the topics or as a frame with buttons placed around them. Setting
 * HighlightTopicSelection or DrawFrame, or a layout or zoom change of the attached canvas, calls
 * RefreshHighlight, which keeps at most one TryToHighlight queued on the dispatcher.
 * TryToHighlight waits until every topic visual is loaded, builds a convex hull of their bounds in
 * overlay coordinates, widens and rounds it, and passes the result to SetHighlight. The internal
 * fade methods animate the opacity of the fog and frame hosts separately from the geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineTro.Wpf;
using MineTro.Utils;
using MineTro.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Shell;
using MineTro.Gui.ViewModel;
using Artefact.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using MineTro.Gui.Presentation;

namespace MineTro.Gui.View
{
    /// <summary>
    /// Displayed on top of the main window to show a set of action buttons
    /// or a blend/highlight window.
    /// </summary>
    public partial class PresentationOverlay
    {
        #region Fields
        /// <summary>
        /// Changing TargetCanvas runs TargetCanvasChanged, which moves the zoom and layout event
        /// handlers from the old canvas to the new one.
        /// </summary>
        public static readonly DependencyProperty TargetCanvasProperty =
            DependencyProperty.Register(
                ResourceStrings.GetDecodedString(24298),
                typeof(MapVisual), typeof(PresentationOverlay),
                new FrameworkPropertyMetadata(
                    TargetCanvasChanged
                )
            );

        private IEnumerable<TopicNode> _highlightTopicSelection;
        private bool _drawFrame = false;
        /// <summary>
        /// Holds the overlay-space position of the canvas point (1,1) at the last zoom change. It
        /// is used to skip refreshes when zooming left the canvas in place.
        /// </summary>
        private Point _oldTargetCanvasVisualOffset;
        /// <summary>
        /// True from the moment a refresh is queued until a TryToHighlight run completes. While it
        /// is set, further RefreshHighlight calls are dropped, so a burst of changes produces one
        /// update.
        /// </summary>
        private bool _highlightUpdate;

        #endregion
        #region Initilization

        public PresentationOverlay()
        {
            InitializeComponent();
            InitFogOverlay();
        }

        /// <summary>
        /// Adds a blur to the fog only when RenderCapabilityHelper.UseEffects allows effects. It is
        /// also called after a fog fade-in to put the blur back.
        /// </summary>
        private void InitFogOverlay()
        {
            if (RenderCapabilityHelper.UseEffects)
            {
                fogOverlayHost.Effect = new BlurEffect();
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Every assignment refreshes, with no equality check, so reassigning the same collection
        /// redraws it.
        /// </summary>
        public IEnumerable<TopicNode> HighlightTopicSelection
        {
            get { return _highlightTopicSelection; }
            set
            {
                _highlightTopicSelection = value;
                RefreshHighlight();
            }
        }

        public bool DrawFrame
        {
            get { return _drawFrame; }
            set
            {
                // Unlike HighlightTopicSelection, an unchanged value causes no refresh.
                if (Equals(_drawFrame, value))
                    return;

                _drawFrame = value;
                RefreshHighlight();
            }
        }

        /// <summary>
        /// canvas 
        /// do not use it in a binding! In case of a bind use <see cref="WpfExtensions.WeakBind"/>
        /// </summary>
        public MapVisual TargetCanvas
        {
            get { return (MapVisual)GetValue(TargetCanvasProperty); }
            set { SetValue(TargetCanvasProperty, value); }
        }

        #endregion

        #region Events

        /// <summary>
        /// Detaches from the old canvas before attaching to the new one, so the overlay stops
        /// listening to a canvas it no longer targets. Both helpers ignore null, which covers the
        /// first assignment and clearing.
        /// </summary>
        private static void TargetCanvasChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PresentationOverlay)
                (d as PresentationOverlay).RemoveTargetCanvasEventHooks(e.OldValue as MapVisual);

            if (d is PresentationOverlay)
                (d as PresentationOverlay).AttachTargetCanvasEventHooks(e.NewValue as MapVisual);
        }

        private void AttachTargetCanvasEventHooks(MapVisual targetCanvas)
        {
            if (targetCanvas == null)
                return;

            targetCanvas.ZoomFactorChanged += TargetCanvasZoomFactorChanged;
            // The layout event lives on the canvas's ViewModel, so removal only detaches the
            // handler if it finds the same ViewModel instance.
            targetCanvas.ViewModel.LayoutChanged += TargetCanvasLayoutChanged;
        }

        private void RemoveTargetCanvasEventHooks(MapVisual targetCanvas)
        {
            if (targetCanvas == null)
                return;

            targetCanvas.ZoomFactorChanged -= TargetCanvasZoomFactorChanged;
            targetCanvas.ViewModel.LayoutChanged -= TargetCanvasLayoutChanged;
        }

        private void TargetCanvasLayoutChanged(object sender, EventArgs e)
        {
            // Layout changes redraw only while the overlay is visible, not fully transparent, and
            // has topics to highlight.
            if (IsVisible && Opacity > 0 && !HighlightTopicSelection.IsEmpty())
            {
                RefreshHighlight();
            }
        }

        private void TargetCanvasZoomFactorChanged(object sender, EventArgs e)
        {
            // Maps the canvas point (1,1) into overlay coordinates to test whether the zoom moved
            // or scaled the canvas relative to the overlay. If the point is unchanged, the current
            // outline is kept.
            var currentPosition = TargetCanvas.TransformToVisual(this).Transform(new Point(1, 1));
            if (_oldTargetCanvasVisualOffset != currentPosition)
                RefreshHighlight();
            _oldTargetCanvasVisualOffset = currentPosition;
        }

        private void RefreshHighlight()
        {
            if (_highlightUpdate)
                return;

            _highlightUpdate = true;
            // Loaded priority sits below Render, so pending layout and render work on the canvas
            // runs before bounds are measured.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (TryToHighlight())
                {
                    _highlightUpdate = false;
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Returns true when the highlight is done or there is nothing to show, which lets the
        /// caller clear _highlightUpdate. It returns false only after scheduling a retry.
        /// </summary>
        private bool TryToHighlight()
        {
            // Both hosts are hidden first, so every early return leaves no stale highlight on
            // screen.
            fogOverlayHost.Visibility = Visibility.Collapsed;
            frameHost.Visibility = Visibility.Collapsed;

            if (TargetCanvas == null || HighlightTopicSelection.IsEmpty())
                return true;

            TopicNode[] selectedTopics = TargetCanvas.ViewModel.CalculateSelectedTopics(HighlightTopicSelection);

            // check if all visuals are loaded. If not try again later
            if (selectedTopics.FirstOrDefault(node => !TargetCanvas.IsLoaded(node)) != null)
            {
                // Retries at Background priority, below Loaded, so higher-priority dispatcher work
                // runs first. _highlightUpdate stays true meanwhile, so new refresh requests are
                // absorbed by this retry chain.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (TryToHighlight())
                    {
                        _highlightUpdate = false;
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
                return false;
            }

            // calculate boundings
            var points = new List<Point>();
            // Hidden topics add no points, so a selection made only of hidden topics ends with an
            // empty point list.
            foreach (var selectedTopic in selectedTopics)
                if (!selectedTopic.IsHidden)
                    points.AddRange(TargetCanvas.GetBoundsOfTopic(selectedTopic).GetPoints());
            
            // zero case
            IEnumerable<Point> boundingPolygon = 
                points.Count == 0
                ?  points
                : points.GetConvexHull();

            // The hull is in canvas coordinates, and each point is converted into the overlay's
            // own space. Select is lazy, so the points are transformed while the outline is built.
            var transform = TargetCanvas.TransformToVisual(this);
            boundingPolygon = boundingPolygon.Select(e => transform.Transform(e));

            // The margin scales with zoom: at ZoomFactor 1.5 the polygon is widened by 30, while
            // the corner rounding stays fixed at 10.
            double widen = 20 * TargetCanvas.ZoomFactor;
            double curving = 10;
            StreamGeometry boundingOutline = boundingPolygon
                .GetWiderPolygon(widen)
                .GetRoundedOutline( curving );

            // Freezing makes the geometry read-only before its bounds are read and it is handed to
            // SetHighlight.
            boundingOutline.Freeze();

            // An empty outline, such as one built from an empty point list, leaves both hosts
            // hidden.
            if (boundingOutline.Bounds.IsEmpty)
                return true;

            SetHighlight(boundingOutline);
            return true;
        }

        private void SetHighlight(StreamGeometry outline)
        {
            if (DrawFrame)
            {
                var bounds = outline.Bounds;
                Canvas.SetLeft(frame, bounds.X);
                Canvas.SetTop(frame, bounds.Y);
                // The buttons sit just inside the frame's stroke: with bounds.X at 100 and
                // StrokeThickness 2, they start at 102.
                Canvas.SetLeft(frameButtons, bounds.X + frame.StrokeThickness);
                Canvas.SetTop(frameButtons, bounds.Y + frame.StrokeThickness);

                frame.Width = bounds.Width;
                frame.Height = bounds.Height;
                
                frameHost.Visibility = Visibility.Visible;
            }
            else
            {
                // In fog mode, a rectangle covering the whole overlay minus the outline gives a
                // fog with a hole where the topics are.
                var root = new RectangleGeometry(new Rect(new Size(ActualWidth, ActualHeight)));
                var combine = System.Windows.Media.Geometry.Combine(root, outline, GeometryCombineMode.Exclude, null);
                combine.Freeze();

                fogOverlayPath.Data = combine;
                fogOverlayHost.Visibility = Visibility.Visible;
            }
        }

        #endregion
        #region animations
        /// <summary>
        /// The blur is removed while the animation runs. OnFogOverlayAnimationComplete restores it
        /// through InitFogOverlay, which adds it back only when effects are enabled.
        /// </summary>
        internal void FadeInFog( double target, double timeTarget )
        {
            fogOverlayHost.Effect = null;
            fogOverlayHost.AlphaTo(target, timeTarget).OnComplete(OnFogOverlayAnimationComplete);
        }

        private void OnFogOverlayAnimationComplete(EaseObject easeObject, double percent)
        {
            InitFogOverlay();
        }

        /// <summary>
        /// Unlike FadeInFog, this leaves the blur off after fading to 0, and the blur returns only
        /// when a later FadeInFog completes.
        /// </summary>
        internal void FadeOutFog()
        {
            fogOverlayHost.Effect = null;
            fogOverlayHost.AlphaTo(0, 0.3);
        }

        /// <summary>
        /// Frame fades change only frameHost's opacity, while its Visibility is still set by
        /// TryToHighlight and SetHighlight.
        /// </summary>
        internal void FadeInFrame()
        {
            frameHost.AlphaTo(1, 0.5);
        }

        internal void FadeOutFrame()
        {
            frameHost.AlphaTo(0, 0.3);
        }
        #endregion
    }
}
