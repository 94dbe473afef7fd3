using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using MineTro.Wpf.FlexibleLine;

namespace MineTro.Gui.Controls.FlexibleLine
{
    /// <summary>
    /// The tangent handles of a selected vertex of a flexible line: the vertex is the end point of
    /// <see cref="TargetSegment"/>, one handle is that segment's second control point and the other
    /// the first control point of the next segment. Dragging a handle moves it and mirrors the other
    /// through the vertex, so the line stays smooth there.
    /// </summary>
    public class BezierControlStick : IDisposable
    {
        private const double HandleSize = 7;

        private Canvas _canvas;
        private readonly BezierSegment _nextSegment;
        private readonly Line _stick;
        private readonly DragPointController _inHandle;
        private readonly DragPointController _outHandle;
        private bool _isFilledHandler;

        public event EventHandler OnControlChanged;
        public event EventHandler OnControlDragStart;
        public event EventHandler OnControlDragOver;
        public event EventHandler OnClicked;

        public BezierControlStick(Canvas canvas, BezierSegment targetSegment, BezierSegment nextSegment)
        {
            _canvas = canvas;
            TargetSegment = targetSegment;
            _nextSegment = nextSegment;

            _stick = new Line { Stroke = Brushes.DarkBlue, StrokeThickness = 0.6, IsHitTestVisible = false };
            _canvas.Children.Add(_stick);
            Panel.SetZIndex(_stick, 99);
            _inHandle = CreateHandle((sender, position) => MoveHandles(position, true));
            _outHandle = CreateHandle((sender, position) => MoveHandles(position, false));
            IsFilledHandler = false;
            UpdateVisuals();
        }

        /// <summary>
        /// The segment whose end point is the vertex this stick belongs to.
        /// </summary>
        public BezierSegment TargetSegment { get; private set; }

        /// <summary>
        /// Whether the handles are drawn filled, which marks control points that the user has set.
        /// </summary>
        public bool IsFilledHandler
        {
            get { return _isFilledHandler; }
            set
            {
                _isFilledHandler = value;
                foreach (var handle in new[] { _inHandle, _outHandle })
                    ((Shape)handle.ControlTarget).Fill = value ? Brushes.DarkBlue : Brushes.White;
            }
        }

        private DragPointController CreateHandle(VertexChangedCallback callback)
        {
            var ellipse = new Ellipse { Width = HandleSize, Height = HandleSize, Stroke = Brushes.DarkBlue, StrokeThickness = 0.6 };
            _canvas.Children.Add(ellipse);
            Panel.SetZIndex(ellipse, 100);
            var controller = new DragPointController(ellipse, callback);
            controller.ControllerBeginDrag += (sender, e) => OnControlDragStart?.Invoke(this, e);
            controller.ControllerDragOver += (sender, e) => OnControlDragOver?.Invoke(this, e);
            controller.TargetMouseDown += (sender, e) => OnClicked?.Invoke(this, e);
            return controller;
        }

        private void MoveHandles(Point position, bool incoming)
        {
            Point vertex = TargetSegment.Point3;
            Point mirrored = vertex - (position - vertex);
            TargetSegment.Point2 = incoming ? position : mirrored;
            _nextSegment.Point1 = incoming ? mirrored : position;
            UpdateVisuals();
            OnControlChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Places the handles again where the segments' control points now are.
        /// </summary>
        public void ResetPosition()
        {
            UpdateVisuals();
        }

        /// <summary>
        /// Moves both control points, and their handles, along with a vertex that moved by <paramref name="offset"/>.
        /// </summary>
        public void OffsetPosition(Point offset)
        {
            var delta = new Vector(offset.X, offset.Y);
            TargetSegment.Point2 += delta;
            _nextSegment.Point1 += delta;
            UpdateVisuals();
        }

        private void UpdateVisuals()
        {
            Place(_inHandle.ControlTarget, TargetSegment.Point2);
            Place(_outHandle.ControlTarget, _nextSegment.Point1);
            _stick.X1 = TargetSegment.Point2.X;
            _stick.Y1 = TargetSegment.Point2.Y;
            _stick.X2 = _nextSegment.Point1.X;
            _stick.Y2 = _nextSegment.Point1.Y;
        }

        private static void Place(FrameworkElement handle, Point center)
        {
            Canvas.SetLeft(handle, center.X - HandleSize / 2);
            Canvas.SetTop(handle, center.Y - HandleSize / 2);
        }

        public void Dispose()
        {
            if (_canvas == null)
                return;
            foreach (var handle in new[] { _inHandle, _outHandle })
            {
                _canvas.Children.Remove(handle.ControlTarget);
                handle.Dispose();
            }
            _canvas.Children.Remove(_stick);
            _canvas = null;
        }
    }
}
