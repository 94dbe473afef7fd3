using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Gui.LinkLines;
using MineTro.Gui.ViewModel;
using MineTro.Wpf.Animation;

namespace MineTro.Gui.View
{
    /// <summary>
    /// What the map view asks of its canvas: the topics at a point or in an area, their bounds on this
    /// canvas, and the part of the canvas that the surrounding scroll viewer shows, which it moves and zooms.
    /// </summary>
    public partial class MapVisual
    {
        public static readonly DependencyProperty PresentationModeProperty =
            DependencyProperty.Register("PresentationMode", typeof(PresentationMode), typeof(MapVisual),
                new FrameworkPropertyMetadata(PresentationMode.Edit));

        public event EventHandler ZoomFactorChanged;

        public PresentationMode PresentationMode
        {
            get { return (PresentationMode)GetValue(PresentationModeProperty); }
            set { SetValue(PresentationModeProperty, value); }
        }

        public bool IsPresentationMode { get; set; }

        public long LatestVersionNumber
        {
            get { return ViewModel.LatestVersionNumber; }
        }

        /// <summary>
        /// The part of this canvas that the scroll viewer around it shows, in this canvas's coordinates.
        /// </summary>
        public Rect Viewport
        {
            get
            {
                var scrollViewer = GetScrollViewer();
                if (scrollViewer == null) {
                    return new Rect(RenderSize);
                }

                return scrollViewer.TransformToVisual(this).TransformBounds(
                    new Rect(0, 0, scrollViewer.ViewportWidth, scrollViewer.ViewportHeight));
            }
        }

        private ScrollViewer GetScrollViewer()
        {
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            while (parent != null && !(parent is ScrollViewer)) {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as ScrollViewer;
        }

        /// <summary>
        /// The topic whose visual lies under the point, or null.
        /// </summary>
        public TopicNode HitTest(Point point)
        {
            var result = VisualTreeHelper.HitTest(this, point);
            DependencyObject hit = result == null ? null : result.VisualHit;
            while (hit != null && hit != this) {
                var visual = hit as TopicNodeVisual;
                if (visual != null) {
                    return visual.TopicNode;
                }

                hit = VisualTreeHelper.GetParent(hit);
            }

            return null;
        }

        public bool IsTopicNodeVisible(TopicNode topicNode)
        {
            var visual = TryGetTopicNodeVisual(topicNode);
            return visual != null && !visual.ViewModel.IsHidden;
        }

        /// <summary>
        /// The topic's bounds on this canvas.
        /// </summary>
        public Rect GetBoundsOfTopic(TopicNode topicNode)
        {
            var visual = TryGetTopicNodeVisual(topicNode);
            return visual == null ? Rect.Empty : GetBoundsOfElement(visual);
        }

        private Rect GetBoundsOfElement(UIElement element)
        {
            return element.TransformToAncestor(this).TransformBounds(new Rect(element.RenderSize));
        }

        public IEnumerable<Rect> GetTopicHotSpots(TopicNode topicNode)
        {
            yield return GetBoundsOfTopic(topicNode);
        }

        public IEnumerable<TopicNode> GetTopicNodesInBounds(Rect bounds)
        {
            return VisualDictionary.Keys.Where(node => IsTopicNodeVisible(node) && bounds.IntersectsWith(GetBoundsOfTopic(node)));
        }

        public LinkLine GetLinkLineVisual(TopicNode topicNode)
        {
            LinkLine line;
            return topicNode != null && LinkLineVisuals.TryGetValue(topicNode, out line) ? line : null;
        }

        public TopicNodeVisual FindTopicNodeVisual(TopicNode topicNode)
        {
            return TryGetTopicNodeVisual(topicNode);
        }

        public TopicNodeViewModel GetTopicVisual(TopicNode topicNode)
        {
            return ViewModel.GetTopicNodeViewModel(topicNode);
        }

        public bool IsLoaded(TopicNode topicNode)
        {
            var visual = TryGetTopicNodeVisual(topicNode);
            return visual != null && visual.IsLoaded;
        }

        /// <summary>
        /// The shown topic that passes the filter and lies nearest the point, no farther than the distance.
        /// </summary>
        public TopicNode FindClosestTopicNode(Func<TopicNode, bool> filter, Point point, double maxDistance)
        {
            TopicNode closest = null;
            foreach (var node in VisualDictionary.Keys.Where(n => IsTopicNodeVisible(n) && filter(n))) {
                Rect bounds = GetBoundsOfTopic(node);
                double dx = Math.Max(0, Math.Max(bounds.Left - point.X, point.X - bounds.Right));
                double dy = Math.Max(0, Math.Max(bounds.Top - point.Y, point.Y - bounds.Bottom));
                double distance = Math.Sqrt(dx * dx + dy * dy);
                if (distance <= maxDistance) {
                    maxDistance = distance;
                    closest = node;
                }
            }

            return closest;
        }

        /// <summary>
        /// Where the lines to the topic's subtopics leave it: the middle of its side that faces them.
        /// </summary>
        public Point GetMasterConnectionPoint(TopicNode topicNode)
        {
            Rect bounds = GetBoundsOfTopic(topicNode);
            Point center = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            Vector direction = GetChildDirection(topicNode);
            return center + new Vector(direction.X * bounds.Width / 2, direction.Y * bounds.Height / 2);
        }

        /// <summary>
        /// Where a line to a new subtopic of the topic bends, a step away from its connection point.
        /// </summary>
        public Point GetMasterConnectionPointOfChild(TopicNode topicNode)
        {
            return GetMasterConnectionPoint(topicNode) + GetChildDirection(topicNode) * 20;
        }

        private static Vector GetChildDirection(TopicNode topicNode)
        {
            switch (topicNode.View.AxisLayoutSettings.Orientation) {
                case AxisLayoutSettings.LayoutOrientation.Left:
                    return new Vector(-1, 0);
                case AxisLayoutSettings.LayoutOrientation.Up:
                    return new Vector(0, -1);
                case AxisLayoutSettings.LayoutOrientation.Down:
                    return new Vector(0, 1);
                default:
                    return new Vector(1, 0);
            }
        }

        public ITopicNodeVisual GetVisualOfTopicNode(TopicNode topicNode)
        {
            return TryGetTopicNodeVisual(topicNode);
        }

        /// <summary>
        /// Runs the action once the pending layout of the map has been done and shown.
        /// </summary>
        public void CheckAndExecuteAfterLayoutFinished(Action action, object owner, string description)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, action);
        }

        /// <summary>
        /// How far the view must move (offset, in this canvas's coordinates) and how much its zoom must change
        /// so that it shows the bounds: zooming out or in only where allowed, within the given limits; it centres
        /// the bounds when asked, else moves no more than needed.
        /// </summary>
        public void CalculateViewportChange(Rect bounds, bool allowZoomOut, bool allowZoomIn, out Vector offset,
            out double additionalZoom, double? minZoom, double? maxZoom, bool center)
        {
            Rect viewport = Viewport;
            double zoom = ZoomFactor;
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0 || viewport.IsEmpty) {
                offset = new Vector();
                additionalZoom = 0;
                return;
            }

            double fittingZoom = ZoomFactor * Math.Min(viewport.Width / bounds.Width, viewport.Height / bounds.Height);
            if ((fittingZoom < zoom && allowZoomOut) || (fittingZoom > zoom && allowZoomIn)) {
                zoom = fittingZoom;
            }

            zoom = Math.Max(minZoom ?? zoom, Math.Min(maxZoom ?? zoom, zoom));
            additionalZoom = zoom - ZoomFactor;

            var size = new Size(viewport.Width * ZoomFactor / zoom, viewport.Height * ZoomFactor / zoom);
            var viewportCenter = new Point(viewport.X + viewport.Width / 2, viewport.Y + viewport.Height / 2);
            var newViewport = new Rect(viewportCenter.X - size.Width / 2, viewportCenter.Y - size.Height / 2, size.Width, size.Height);
            if (center) {
                offset = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2) - viewportCenter;
                return;
            }

            offset = new Vector(GetShift(bounds.Left, bounds.Right, newViewport.Left, newViewport.Right),
                GetShift(bounds.Top, bounds.Bottom, newViewport.Top, newViewport.Bottom));
        }

        private static double GetShift(double start, double end, double viewStart, double viewEnd)
        {
            if (start < viewStart || end - start > viewEnd - viewStart) {
                return start - viewStart;
            }

            return end > viewEnd ? end - viewEnd : 0;
        }

        /// <summary>
        /// Moves and zooms the view so that it shows the bounds, then runs the callback.
        /// </summary>
        public void TransitionToViewport(Rect bounds, Equations equation, TimeSpan duration, bool allowZoomOut,
            bool allowZoomIn, Action finished = null, double? minZoom = null, double? maxZoom = null, bool center = false)
        {
            Vector offset;
            double additionalZoom;
            CalculateViewportChange(bounds, allowZoomOut, allowZoomIn, out offset, out additionalZoom, minZoom, maxZoom, center);
            Rect viewport = Viewport;
            var viewportCenter = new Point(viewport.X + viewport.Width / 2, viewport.Y + viewport.Height / 2) + offset;

            ZoomFactor += additionalZoom;
            UpdateLayout();
            var scrollViewer = GetScrollViewer();
            var content = scrollViewer == null ? null : scrollViewer.Content as Visual;
            if (content != null) {
                Point centerInContent = TransformToAncestor(content).Transform(viewportCenter);
                scrollViewer.ScrollToHorizontalOffset(centerInContent.X - scrollViewer.ViewportWidth / 2);
                scrollViewer.ScrollToVerticalOffset(centerInContent.Y - scrollViewer.ViewportHeight / 2);
            }

            if (finished != null) {
                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, finished);
            }
        }

        /// <summary>
        /// Scrolls the bounds into view, centred when asked, without changing the zoom.
        /// </summary>
        public void MakeVisible(Rect bounds, bool center = false, double animationDurationInSeconds = 0)
        {
            TransitionToViewport(bounds, Equations.InverseTriangle, TimeSpan.FromSeconds(animationDurationInSeconds),
                false, false, null, null, null, center);
        }

        public void CenterInView(TopicNodeVisual visual)
        {
            MakeVisible(GetBoundsOfElement(visual), true, 0);
        }

        public void Dispose()
        {
            ViewModel.LayoutChanged -= OnLayoutChanged;
            ViewModel.TopicRemoved -= OnTopicRemoved;
            ViewModel.LinkLineChanged -= OnLinkLineChanged;
            ViewModel.LinkLineRemoved -= OnLinkLineRemoved;
            foreach (var visual in VisualDictionary.Values) {
                visual.Dispose();
            }

            foreach (var line in LinkLineVisuals.Values) {
                line.Dispose();
            }

            VisualDictionary.Clear();
            LinkLineVisuals.Clear();
            Children.Clear();
        }
    }
}
