/*
 * Draws the drop indicator over a map canvas while a drag is active, and exposes the drop target,
 * its layout group and the insertion index worked out from the pointer. When IsDragActive turns
 * true, it hooks the window's PreviewDragOver. Each drag-over then stores the pointer position in
 * MapVisual coordinates and requests a redraw. OnRender finds the nearest eligible topic, picks
 * the drop parent, sets DropTarget, IsDropInSecondGroup and LinesCenter, and draws a connector
 * line and a rotated bar. GetInsertionLevel reads that state, so its result reflects the last
 * render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MineTro.Data;
using MineTro.Gui.View;
using MineTro.Utils;

namespace MineTro.Gui
{
    [DoNotObfuscate]
    class MapCanvasDragAndDropOverlay : FrameworkElement
    {
        /// <summary>
        /// Length of the indicator bar, and the length of the fallback bar when no topic is near.
        /// </summary>
        private const double DefaultHotSpottedSize = 75;
        /// <summary>
        /// Thickness of the indicator bar.
        /// </summary>
        private const double HotSpottedOffestSize = 14;
        /// <summary>
        /// Farthest distance from the pointer at which a topic is still taken as the drop
        /// candidate.
        /// </summary>
        private const double AllowedHotSpottedDistance = 120;
        private Window _window;
        /// <summary>
        /// Pointer positions, topic bounds and connection points are all read in this visual's
        /// coordinate space.
        /// </summary>
        public static readonly DependencyProperty MapVisualProperty = DependencyProperty.Register("MapVisual", typeof(MapVisual), typeof(MapCanvasDragAndDropOverlay), new UIPropertyMetadata(null));
        public static readonly DependencyProperty IsDragActiveProperty = DependencyProperty.Register("IsDragActive", typeof(bool), typeof(MapCanvasDragAndDropOverlay), new UIPropertyMetadata(false));

        public MapCanvasDragAndDropOverlay()
        {
            // With hit testing off, drag events pass through to the map, so positions come from
            // the window-level PreviewDragOver instead.
            IsHitTestVisible = false;
        }

        /// <summary>
        /// The window is resolved lazily, because it is only known once the overlay sits in a
        /// visual tree; without one the method throws.
        /// </summary>
        private void CheckWindow()
        {
            if (_window == null)
                _window = Window.GetWindow(this);

            if (_window == null)
                throw new ApplicationException("cannot add MapCanvasDragAndDropOverly to DragAndDropOverlay - there is no window!");

            _window.PreviewDragOver += OnWindowPreviewDragOver;
        }

        /// <summary>
        /// Tunnelling events reach the window before any child, so drags over any part of it update
        /// the indicator.
        /// </summary>
        private void OnWindowPreviewDragOver(object sender, DragEventArgs e)
        {
            if (IsDragActive)
                RefreshPositions(e.GetPosition(MapVisual));
        }

        void DetachFromWindow()
        {
            if (_window != null)
                _window.PreviewDragOver -= OnWindowPreviewDragOver;
        }

        ~MapCanvasDragAndDropOverlay()
        {
            DetachFromWindow();
        }

        public MapVisual MapVisual
        {
            get { return (MapVisual)GetValue(MapVisualProperty); }
            set { SetValue(MapVisualProperty, value); }
        }
        public bool IsDragActive
        {
            get { return (bool)GetValue(IsDragActiveProperty); }
            set { SetValue(IsDragActiveProperty, value); }
        }

        /// <summary>
        /// Only IsDragActive matters here; a redraw is requested on both transitions so that the
        /// indicator is cleared when the drag ends.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property != IsDragActiveProperty)
                return;

            this.InvalidateRender();

            if (IsDragActive)
            {
                CheckWindow();
                // No drag event has arrived yet, so the first position comes from the current
                // mouse location.
                RefreshPositions(Mouse.GetPosition(MapVisual));
            }
            else
                DetachFromWindow();
        }

        private void RefreshPositions(Point position)
        {
            if (!IsDragActive)
                return;
            PointerPosition = position;
            this.InvalidateRender();
        }

        private void InvalidateRender()
        {
            InvalidateVisual();
        }

        public bool ShowOverlay
        {
            get { return IsDragActive; }
            set { IsDragActive = value; }
        }

        public TopicNode OverlayedNode { get { return DropTarget; } }

        public bool IsFlipped { get { return IsDropInSecondGroup; } }

        public Point VirtualLoc { get { return PointerPosition; } }

        public int GetNodeIndex()
        {
            return GetInsertionLevel();
        }

        public Point PointerPosition { get; private set; }
        public TopicNode DropTarget { get; private set; }
        public bool IsDropInSecondGroup { get; private set; }
        /// <summary>
        /// Foot of the pointer on the indicator's guide line, set by OnRender and read by
        /// GetInsertionLevel.
        /// </summary>
        private Point LinesCenter { get; set; }

        /// <summary>
        /// Returns -1 with no target, 0 when the target has no children, and the child count when
        /// it is collapsed. Otherwise it counts the children in the drop group whose layout
        /// position lies before the drop point along the layout axis. Example: children at indexes
        /// 0, 1 and 2 projected at -30, 10 and 50, with a cut at 20, give max(0,1)+1 = 2.
        /// </summary>
        public int GetInsertionLevel()
        {
            if (DropTarget == null)
                return -1;
            if (DropTarget.Children.IsEmpty())
                return 0;

            var children = DropTarget.Children.ToArray();
            if (!DropTarget.IsExpanded)
                return children.Length;

            var parentView = MapVisual.GetTopicVisual(DropTarget);
            // Reference point: the map centre shifted by the parent's content offset and child
            // displacement, so that LinesCenter becomes comparable with the children's relative
            // locations.
            var lastCenter = new Vector(MapVisual.ActualWidth / 2, MapVisual.ActualHeight / 2) + parentView.LayoutNode.ContentOffset.ToVector() + parentView.LayoutNode.ChildrenDisplacement;
            var axis = DropTarget.View.IsLayoutHorizontal ? new Vector(1, 0) : new Vector(0, 1);
            // Dot product with the unit axis, which keeps only the X or the Y coordinate.
            Func<Point, double> project = point => axis.X * point.X + axis.Y * point.Y;

            var lastProjectedCut = project(LinesCenter - lastCenter);
            var brothers = new List<TopicNode>();
            // Dropping into the second group puts the new topic after every first-group child, so
            // all of those count as earlier siblings.
            if (IsDropInSecondGroup)
                brothers.AddRange(children.Where(i => i.View.IsInSecondLayoutGroup == false));

            foreach (var child in children.Where(i => i.View.IsInSecondLayoutGroup == IsDropInSecondGroup))
            {
                parentView = MapVisual.GetTopicVisual(child);
                // Children with no visual are skipped.
                if (parentView == null)
                    continue;
                var center = parentView.LayoutNode.RelativeLocation;
                var projectedCut = project(center);
                if (projectedCut < lastProjectedCut)
                    brothers.Add(child);
            }

            if (brothers.IsEmpty())
                return 0;

            // Positions come from SubTopics, so the result is one past the last counted sibling.
            return brothers.Select(i => DropTarget.SubTopics.IndexOf(i)).Max() + 1;
        }

        /// <summary>
        /// True means the node itself becomes the drop parent; false makes OnRender use the node's
        /// parent. Radial, floating and callout nodes always return true. With two hot spots, true
        /// means the second one is nearer. Distance is the length of the vector made of the
        /// smallest per-axis gap to an edge or the centre. On a tie, the stable OrderBy keeps the
        /// first spot and so returns false.
        /// </summary>
        private bool ShouldInsertAsFloating(TopicNode node, Point point)
        {
            if (node.View.IsRadialLayout)
                return true;
            if (node.IsFloatingTopic)
                return true;
            if (node.IsCallout)
                return true;

            var relativeTopicHotSpots = MapVisual.GetTopicHotSpots(node).ToArray();
            if (relativeTopicHotSpots.Length == 2)
            {
                var firstSpot = relativeTopicHotSpots[0];
                var secondSpot = relativeTopicHotSpots[1];

                Func<Rect, Point, double> distanceBetween = (rect, point2) =>
                {
                    var distanceX = new[] { rect.Left - point2.X, rect.Right - point2.X, rect.GetCenter().X - point2.X }.Select(d => Math.Abs(d)).Min();
                    var distanceY = new[] { rect.Top - point2.Y, rect.Bottom - point2.Y, rect.GetCenter().Y - point2.Y }.Select(d => Math.Abs(d)).Min();
                    return new Vector(distanceX, distanceY).Length;
                };

                Rect closestRect = new[] { firstSpot, secondSpot }.OrderBy(r => distanceBetween(r, point)).First();
                return closestRect == secondSpot;
            }

            var rect1 = relativeTopicHotSpots.First();

            // With one hot spot, true when the point is in the third of the rectangle given by the
            // orientation. Example for the default case: Left 0 and Width 90 give true when X <
            // 30.
            switch (node.View.AxisLayoutSettings.Orientation)
            {
                case AxisLayoutSettings.LayoutOrientation.Left:
                    return rect1.Right - rect1.Width / 3 < point.X;
                case AxisLayoutSettings.LayoutOrientation.Up:
                    return rect1.Top + rect1.Height / 3 > point.Y;
                case AxisLayoutSettings.LayoutOrientation.Down:
                    return rect1.Bottom - rect1.Height / 3 < point.Y;
                default:
                    return rect1.Left + rect1.Width / 3 > point.X;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (!IsDragActive)
                return;

            if (MapVisual == null || MapVisual.Map == null)
                return;

            var transform = MapVisual.TransformToVisual(this);
            var mp = PointerPosition;
            // Boundaries and shapes are excluded, and the search is limited to the allowed
            // distance.
            var closestNonFloatingTopicNode = MapVisual.FindClosestTopicNode(node => !node.IsBoundary && !node.IsShape, mp, AllowedHotSpottedDistance);

            if (closestNonFloatingTopicNode == null)
            {
                // No candidate: a plain bar is drawn at the pointer and DropTarget is cleared;
                // IsDropInSecondGroup keeps its last value.
                var insertRect = new Rect(0, 0, DefaultHotSpottedSize, HotSpottedOffestSize)
                                .GetTranslated(mp.ToVector());

                drawingContext.PushOpacity(opacity: 0.8);
                drawingContext.DrawRectangle(Brushes.Red, null, transform.TransformBounds(insertRect));
                drawingContext.Pop();

                DropTarget = null;
                return;
            }

            var hotRelativeSpotRect = MapVisual.GetBoundsOfTopic(closestNonFloatingTopicNode);
            var insertAsFloating = ShouldInsertAsFloating(closestNonFloatingTopicNode, mp);
            var parent = closestNonFloatingTopicNode;

            // Sibling insertion: the drop parent becomes the candidate's parent, and its bounds
            // are used for the line start.
            if (!insertAsFloating && closestNonFloatingTopicNode.ParentTopicNode != null)
            {
                parent = closestNonFloatingTopicNode.ParentTopicNode;
                hotRelativeSpotRect = MapVisual.GetBoundsOfTopic(closestNonFloatingTopicNode.ParentTopicNode);
            }

            DropTarget = parent;

            var parentIsRadial = parent.View.IsRadialLayout;
            var parentView = MapVisual.GetTopicVisual(parent);

            // These connection points and the calculated angle are used as they are for non-radial
            // parents.
            var lineStart = MapVisual.GetMasterConnectionPoint(parent);
            var lineEnd = MapVisual.GetMasterConnectionPointOfChild(parent);
            var angle = parent.View.CalculatedLayoutAngle;

            // For radial parents, the line leaves the side of the parent's bounds facing the
            // pointer and runs 20 units outward. When that side is opposite the calculated angle,
            // the angle is turned 180 degrees and the drop goes to the second group. Example:
            // pointer left of centre with angle 45 gives 225 and second group true.
            if (parentIsRadial)
            {
                const double margin = 20;
                Vector direction;

                if (!parent.View.IsLayoutHorizontal)
                {
                    var drawAtLeft = hotRelativeSpotRect.GetCenter().X > mp.X;
                    if (drawAtLeft)
                    {
                        lineStart = new Point(hotRelativeSpotRect.Left, hotRelativeSpotRect.GetCenter().Y);
                        if (angle < 90 || angle > 270)
                        {
                            angle += 180;
                            IsDropInSecondGroup = true;
                        }
                        else
                            IsDropInSecondGroup = false;
                        direction = new Vector(-1, 0);
                    }
                    else
                    {
                        lineStart = new Point(hotRelativeSpotRect.Right, hotRelativeSpotRect.GetCenter().Y);
                        direction = new Vector(1, 0);
                        if (angle > 90 && angle < 270)
                        {
                            IsDropInSecondGroup = true;
                            angle -= 180;
                        }
                        else
                        {
                            IsDropInSecondGroup = false;
                        }
                    }
                }
                else
                {
                    var drawAtTop = hotRelativeSpotRect.GetCenter().Y > mp.Y;

                    if (drawAtTop)
                    {
                        lineStart = new Point(hotRelativeSpotRect.GetCenter().X, hotRelativeSpotRect.Top);
                        direction = new Vector(0, -1);
                        if (angle < 180)
                        {
                            angle -= 180;
                            IsDropInSecondGroup = true;
                        }
                        else
                        {
                            IsDropInSecondGroup = false;
                        }
                    }
                    else
                    {
                        lineStart = new Point(hotRelativeSpotRect.GetCenter().X, hotRelativeSpotRect.Bottom);
                        direction = new Vector(0, 1);
                        if (angle > 180)
                        {
                            IsDropInSecondGroup = true;
                            angle += 180;
                        }
                        else
                        {
                            IsDropInSecondGroup = false;
                        }
                    }
                }

                lineEnd = lineStart + Vector.Multiply(margin, direction);
            }
            else
            {
                IsDropInSecondGroup = false;
            }

            // Guide direction: straight down turned by the layout angle.
            var lineDir = new Vector(0, 1).Rotate(angle);

            // Bar outline centred vertically on the origin, turned to the same angle before being
            // placed.
            var points = new Rect(0, -HotSpottedOffestSize / 2, DefaultHotSpottedSize, HotSpottedOffestSize)
                            .GetPoints()
                            .Rotate(angle);

            Point linesCenter;
            // Intersects the guide line through lineEnd with the perpendicular through the
            // pointer, which gives the pointer's foot on the guide.
            WpfGeometry.LinesIntersect(lineEnd, lineEnd + lineDir, mp, mp + lineDir.GetPerpendicular(), out linesCenter);

            LinesCenter = linesCenter;

            // The drawn line bends at the midpoint between start and end; for example, start (0,0)
            // and end (0,20) give (0,10).
            lineEnd = lineEnd - Vector.Divide(lineEnd - lineStart, 2);

            // Bar points are moved to the foot and then scaled by the transformed (1,1) point,
            // while the other points are mapped into overlay coordinates below.
            points = points
                .Translate(linesCenter.ToVector())
                .Scale(transform.Transform(new Point(1, 1)));

            // Short stub one unit along the negative perpendicular, ending the polyline.
            var secondLinePoint = transform.Transform(linesCenter - lineDir.GetPerpendicular());
            mp = transform.Transform(mp);
            lineStart = transform.Transform(lineStart);
            linesCenter = transform.Transform(linesCenter);
            lineEnd = transform.Transform(lineEnd);

            var pen = new Pen(Brushes.Red, 2.5);
            var geom = new StreamGeometry();
            using (var context = geom.Open())
            {
                // Open, unfilled polyline: start, bend, foot, stub.
                context.BeginFigure(lineStart, true, false);
                context.PolyLineTo(new[] { lineEnd, linesCenter, secondLinePoint }, true, true);
            }

            // A single opacity push covers both the line and the bar until the Pop at the end.
            drawingContext.PushOpacity(0.8);
            drawingContext.DrawGeometry(null, pen, geom);

            geom = new StreamGeometry();
            using (var context = geom.Open())
            {
                context.BeginFigure(points.First(), true, true);
                context.PolyLineTo(points.Skip(1).ToArray(), true, true);
            }

            drawingContext.DrawGeometry(Brushes.Red, null, geom);
            drawingContext.Pop();
        }
    }
}
