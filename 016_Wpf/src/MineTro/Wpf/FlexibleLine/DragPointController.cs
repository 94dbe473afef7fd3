/*
 * Turns a canvas child into a draggable point handle. A left press records the pointer position on
 * the canvas and captures the mouse, and a drag starts only once the pointer has moved more than 3
 * pixels away. Each move during a drag computes the handle's new center, passes it to the vertex
 * callback, and then places the handle by its top-left corner. Mouse up, a move with the left
 * button released, EndDrag or Dispose each end the drag and raise ControllerDragOver.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MineTro.Wpf;

namespace MineTro.Wpf.FlexibleLine
{
	// 点に対するドラッグを処理する。
	public class DragPointController : IDisposable
	{

		private VertexChangedCallback setPosCallback;
		private FrameworkElement dragTargetControl;
		private Canvas pointOwner;
		private bool dragging;
		private Point dragStartMousePoint;
		private Nullable<Point> dragStartPosition = null;

		public FrameworkElement ControlTarget
		{
			get { return dragTargetControl; }
		}

		public event EventHandler ControllerDragOver;
		public event EventHandler ControllerBeginDrag;
		public event MouseEventHandler TargetMouseDown;

		public DragPointController(FrameworkElement target, VertexChangedCallback positionChangedCallback)
		{
			dragTargetControl = target;
			setPosCallback = positionChangedCallback;
			dragTargetControl.MouseMove += new MouseEventHandler(dragTargetControl_MouseMove);
			dragTargetControl.MouseDown += new MouseButtonEventHandler(dragTargetControl_MouseDown);
			dragTargetControl.MouseUp += new MouseButtonEventHandler(dragTargetControl_MouseUp);
			// The cast throws InvalidCastException if the target's parent is not a Canvas, and
			// every position below is measured relative to this canvas.
			pointOwner = (Canvas)target.Parent;
			target.Cursor = Cursors.Hand;
		}

		void dragTargetControl_MouseUp(object sender, MouseButtonEventArgs e)
		{
			Mouse.Capture(null);
			if (dragging)
			{
				this.EndDrag();
				e.Handled = true;
			}
		}

		void dragTargetControl_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Handled is set for every button, so the press never bubbles to the canvas or other
			// ancestors, even when no drag follows.
			e.Handled = true;
			if (TargetMouseDown != null)
			{
				TargetMouseDown(this, e);
			}
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				// マウスの位置はドラッグ可能なエレメントからでなく
				// Canvas の相対位置から取得する
				dragStartMousePoint = e.GetPosition(pointOwner);
				// マウスをキャプチャする
				ToggleCaptureMouse();
			}
		}

		void dragTargetControl_MouseMove(object sender, MouseEventArgs e)
		{
			// ユーザの移動距離が閾値を超えるまではドラッグ開始しない
			if (!dragging)
			{
				if (e.LeftButton != MouseButtonState.Pressed)
				{
					// マウスがドラッグ可能範囲からクリックせずに外に出てきた場合
					return;
				}
				Vector move = dragStartMousePoint - e.GetPosition(pointOwner);
				if (move.Length > 3.0)
				{
					// The drag origin is replaced by the pointer's position inside the element, so
					// later moves can subtract it to get the element's top-left corner.
					BeginDrag(Mouse.GetPosition(dragTargetControl), true);
				}
			}
			if (!dragging)
			{
				return;
			}
			if (e.LeftButton != MouseButtonState.Pressed)
			{
				EndDrag();
				return;
			}
			// マウスの移動に合わせてエレメントの位置変更をかける
			Point pos = e.GetPosition(pointOwner);
			if (double.IsNaN(pos.X))
			{
				return;
			}
			// Example: a 10x10 handle grabbed at (4,6) inside it, with the pointer at (104,206) on
			// the canvas, gives a top-left of (100,200), and the half-size offset then gives the
			// center (105,205) for the callback.
			pos.X -= dragStartMousePoint.X;
			pos.Y -= dragStartMousePoint.Y;
			// 補正
			pos.Offset(dragTargetControl.ActualWidth / 2, dragTargetControl.ActualHeight / 2);

			setPosCallback(this, pos);

			// The callback can dispose this controller, which clears the field, so the element is
			// only repositioned if it is still attached.
			if (dragTargetControl == null)
			{
				return;
			}
			pos.Offset(-dragTargetControl.ActualWidth / 2, -dragTargetControl.ActualHeight / 2);
			Canvas.SetLeft(dragTargetControl, pos.X);
			Canvas.SetTop(dragTargetControl, pos.Y);
		}

		public void Dispose()
		{
			if (dragging)
			{
				if (Debugger.IsAttached)
					Debugger.Break();
				EndDrag();
			}

			dragTargetControl.MouseMove -= new MouseEventHandler(dragTargetControl_MouseMove);
			dragTargetControl.MouseDown -= new MouseButtonEventHandler(dragTargetControl_MouseDown);
			dragTargetControl.MouseUp -= new MouseButtonEventHandler(dragTargetControl_MouseUp);

			pointOwner = null;
			dragTargetControl = null;
			setPosCallback = null;
		}

		/// <summary>
		/// Uses Width and Height rather than ActualWidth and ActualHeight, so the element needs
		/// explicit sizes for its center to land on pt.
		/// </summary>
		public void SetPosition(Point pt)
		{
			// このクラスでは中央位置を基準に配置するが、親コントロールとは矩形の左上を
			// 基準に配置するよう完了する必要がある。よってオフセット分を合わせる。
			double x_offset = -dragTargetControl.Width / 2;
			double y_offset = -dragTargetControl.Height / 2;
			pt.Offset(x_offset, y_offset);
			Canvas.SetLeft(dragTargetControl, pt.X);
			Canvas.SetTop(dragTargetControl, pt.Y);
		}

		public void NotifyInDrag(Point mouseDownPoint)
		{
			// Starts a drag without any pointer movement and without raising ControllerBeginDrag,
			// and takes mouseDownPoint as the grab offset inside the element.
			BeginDrag(mouseDownPoint, false);
		}

		/// <summary>
		/// マウスキャプチャ
		/// </summary>
		private void ToggleCaptureMouse()
		{
			Mouse.Capture(ControlTarget, CaptureMode.Element);
		}

		/// <summary>
		/// ドラッグ開始
		/// </summary>
		private void BeginDrag(Point mouseDownPoint, bool raiseEvent = true)
		{
			dragging = true;
			FrameworkElement fe = this.ControlTarget;
			int top = pointOwner.Children.Count;
			// A z-index equal to the canvas child count puts the dragged handle above its
			// siblings.
			Panel.SetZIndex(fe, top);
			dragStartMousePoint = mouseDownPoint;
			dragStartPosition = Mouse.GetPosition(pointOwner);
			ToggleCaptureMouse();
			if (raiseEvent)
			{
				ControllerBeginDrag.RaiseEvent(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// ドラッグ終了
		/// </summary>
		public void EndDrag()
		{
			if (!dragging)
				return;

			dragging = false;
			Mouse.Capture(null);
			dragStartPosition = null;
			ControllerDragOver.RaiseEvent(this, EventArgs.Empty);
		}
	}


}
