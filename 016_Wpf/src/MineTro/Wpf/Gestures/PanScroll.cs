/*
 * Lets the user scroll the enclosing ScrollViewer by dragging with the right mouse button over the
 * target element. A right-button press records the start point, and mouse moves become a pan only
 * after the pointer has moved at least 5 units. Releasing the button ends the pan, releases the
 * mouse capture and removes the hand cursor. Initialize throws if the target has no ScrollViewer
 * ancestor.
 */
namespace MineTro.Wpf.Gestures
{
    public class PanScroll : GestureBase
    {
        public PanScroll(System.Windows.FrameworkElement target)
            : base(target)
        {
        }

        private System.Windows.Controls.ScrollViewer _scrollViewer;
        private CursorHelper.TemporaryCursor _panningCursor;
        private bool _mousePressed;
        private bool _isPanning;
        private System.Windows.Point _dragStart;

        protected override void Initialize()
        {
            _scrollViewer = _target.FindParent<System.Windows.Controls.ScrollViewer>()
                            ?? throw new System.ArgumentException("PanScroll is not connected to a ScrollViewer");

            _target.MouseRightButtonDown += _target_MouseRightButtonDown;
            _target.MouseRightButtonUp += _target_MouseRightButtonUp;
            _target.MouseMove += _target_MouseMove;
        }

        public bool IsEnabled { get; set; } = true;

        private bool MousePressed => _mousePressed;

        private bool IsPanning => _isPanning;

        private void _target_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!MousePressed) return;

            var currentPos = e.GetPosition(_target);
            // Start minus current: dragging the pointer 10 units right gives an X offset of -10.
            // Both points go through the LayoutTransform, so the offset matches the element's
            // scaled size.
            var offset = _target.LayoutTransform.Transform(DragStart) - _target.LayoutTransform.Transform(currentPos);
            if (!IsPanning)
            {
                // mouse has not moved far, do not consider it a pan yet
                if (offset.Length < 5)
                {
                    return;
                }
            }

            // the mouse has started to move, put into panning mode
            if (!IsPanning)
            {
                // Entering pan mode disposes any earlier cursor before showing the hand. It also
                // captures the mouse over the subtree, so moves outside the element still arrive.
                _isPanning = true;
                CursorHelper.DisposeCursor(ref _panningCursor);
                _panningCursor = CursorHelper.UseTemporaryCursor(_target, System.Windows.Input.Cursors.Hand);
                System.Windows.Input.Mouse.Capture(_target, System.Windows.Input.CaptureMode.SubTree);
            }

            // Any viewport animation on a ZoomableCanvas is stopped so it does not compete with
            // the manual scroll.
            if (_target is Controls.ZoomableCanvas)
            {
                var canvas = (Controls.ZoomableCanvas)_target;
                canvas.StopViewportTransition();
            }

            _scrollViewer.ScrollBy(offset);
        }

        private void _target_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!MousePressed)
            {
                return;
            }

            // Only a real pan marks the release as handled, so a plain right click that moved less
            // than 5 units can still open the context menu.
            if (_isPanning)
            {
                System.Windows.Input.Mouse.Capture(_target, System.Windows.Input.CaptureMode.None);

                if (_isPanning)
                {   // we are panning, prevent the context menu from appearing
                    e.Handled = true;
                    CursorHelper.DisposeCursor(ref _panningCursor);
                }

                _isPanning = false;
            }
            _mousePressed = false;
        }


        private System.Windows.Point DragStart => _dragStart;

        private void _target_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // When disabled, the press is not recorded, so later moves and the release are
            // ignored.
            if (!IsEnabled) return;

            _dragStart = e.GetPosition(_target);
            _mousePressed = true;
        }
    }
}
