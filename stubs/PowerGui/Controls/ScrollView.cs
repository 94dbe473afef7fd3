// Stand-in for PowerGui.Controls (not served by any registry): a control that shows a scrollable,
// zoomable page. Page coordinates are in PageUnit; a page unit covers Zoom times its size at the
// screen resolution. The scroll position and the canvas size (AutoScrollMinSize) are in page units;
// the scroll bars, the mouse (dragging scrolls when allowed), the wheel and the arrow keys move the
// view, and child controls move with the page unless that is suspended.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PowerGui.Utils;

namespace PowerGui.Controls
{
	public class ScrollView : Control
	{
		readonly HScrollBar _hScroll = new HScrollBar { Visible = false };
		readonly VScrollBar _vScroll = new VScrollBar { Visible = false };
		GraphicsUnit _pageUnit = GraphicsUnit.Pixel;
		float _zoom = 1f, _minZoom = 0.1f, _maxZoom = 10f;
		Size _minSize;
		PointF _position;
		ScrollBarPolicy _hPolicy, _vPolicy;
		int _suspendMoveChildren;
		bool _updatingBars;
		Point _lastDragPoint;
		DragingForm _dragingForm;

		public ScrollView()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
				| ControlStyles.Selectable | ControlStyles.UserPaint, true);
			IsMouseScroll = true;
			IsWheelZoom = true;
			IsKeyNavigate = true;
			AutoScroll = true;
			_hScroll.ValueChanged += (sender, e) => OnScrollBarMoved();
			_vScroll.ValueChanged += (sender, e) => OnScrollBarMoved();
			Controls.Add(_hScroll);
			Controls.Add(_vScroll);
		}

		public event EventHandler Scrolled;

		/// <summary>Whether scroll bars are shown at all.</summary>
		public bool AutoScroll { get; set; }

		public bool IsMouseScroll { get; set; }

		public bool IsWheelZoom { get; set; }

		public bool IsKeyNavigate { get; set; }

		public bool AllowRightMouseScroll { get; set; }

		public bool IsDraging { get; private set; }

		/// <summary>Where the last mouse button went down, in pixels.</summary>
		public Point MouseDownPoint { get; private set; }

		public BorderStyle BorderStyle { get; set; }

		public DragingForm DragingForm
		{
			get { return _dragingForm ?? (_dragingForm = new DragingForm()); }
		}

		public ScrollBarPolicy HorizontalScrollBarPolicy
		{
			get { return _hPolicy; }
			set { _hPolicy = value; UpdateScrollBars(); }
		}

		public ScrollBarPolicy VerticalScrollBarPolicy
		{
			get { return _vPolicy; }
			set { _vPolicy = value; UpdateScrollBars(); }
		}

		public GraphicsUnit PageUnit
		{
			get { return _pageUnit; }
			set { _pageUnit = value; UpdateScrollBars(); Invalidate(); }
		}

		public virtual float MinZoom
		{
			get { return _minZoom; }
			set { _minZoom = value; }
		}

		public virtual float MaxZoom
		{
			get { return _maxZoom; }
			set { _maxZoom = value; }
		}

		public virtual float Zoom
		{
			get { return _zoom; }
			set
			{
				value = Math.Max(MinZoom, Math.Min(MaxZoom, value));
				if (value == _zoom)
					return;
				PointF center = GetCenter();
				_zoom = value;
				UpdateScrollBars();
				Center(center);
				Invalidate();
			}
		}

		/// <summary>The size of the page, in page units.</summary>
		public Size AutoScrollMinSize
		{
			get { return _minSize; }
			set { _minSize = value; UpdateScrollBars(); SetPosition(_position); }
		}

		/// <summary>The page point shown at the top left corner.</summary>
		public PointF AutoScrollPosition
		{
			get { return _position; }
			set { SetPosition(value); }
		}

		/// <summary>The part of the page that is shown, in page units.</summary>
		public RectangleF AutoScrollArea
		{
			get { return new RectangleF(_position, ToClient(DisplayRectangle.Size)); }
		}

		public override Rectangle DisplayRectangle
		{
			get
			{
				Rectangle r = ClientRectangle;
				int border = BorderStyle == BorderStyle.None ? 0 : BorderStyle == BorderStyle.FixedSingle ? 1 : 2;
				r.Inflate(-border, -border);
				if (_vScroll.Visible)
					r.Width -= _vScroll.Width;
				if (_hScroll.Visible)
					r.Height -= _hScroll.Height;
				return r;
			}
		}

		public Padding GetBorderPadding()
		{
			Rectangle d = DisplayRectangle;
			return new Padding(d.Left, d.Top, ClientSize.Width - d.Right, ClientSize.Height - d.Bottom);
		}

		#region page and control coordinates

		SizeF PixelsPerUnit
		{
			get
			{
				SizeF dpi = DpiConverter.ScreenDPI;
				return new SizeF(DpiConverter.ToPixel(_pageUnit, dpi.Width, false, 1f) * _zoom,
					DpiConverter.ToPixel(_pageUnit, dpi.Height, false, 1f) * _zoom);
			}
		}

		/// <summary>The transform from page units, drawn with PageUnit, to this control.</summary>
		public virtual Matrix ClientTransform()
		{
			SizeF unit = PixelsPerUnit;
			Rectangle d = DisplayRectangle;
			Matrix m = new Matrix();
			m.Translate(d.X * _zoom / unit.Width, d.Y * _zoom / unit.Height);
			m.Scale(_zoom, _zoom);
			m.Translate(-_position.X, -_position.Y);
			return m;
		}

		public virtual PointF ToClient(Point point)
		{
			SizeF unit = PixelsPerUnit;
			Rectangle d = DisplayRectangle;
			return new PointF((point.X - d.X) / unit.Width + _position.X, (point.Y - d.Y) / unit.Height + _position.Y);
		}

		public virtual RectangleF ToClient(Rectangle rect)
		{
			return new RectangleF(ToClient(rect.Location), ToClient(rect.Size));
		}

		public SizeF ToClient(Size size)
		{
			SizeF unit = PixelsPerUnit;
			return new SizeF(size.Width / unit.Width, size.Height / unit.Height);
		}

		public virtual PointF ToControlF(PointF point)
		{
			SizeF unit = PixelsPerUnit;
			Rectangle d = DisplayRectangle;
			return new PointF((point.X - _position.X) * unit.Width + d.X, (point.Y - _position.Y) * unit.Height + d.Y);
		}

		public virtual RectangleF ToControlF(RectangleF rect)
		{
			SizeF unit = PixelsPerUnit;
			return new RectangleF(ToControlF(rect.Location), new SizeF(rect.Width * unit.Width, rect.Height * unit.Height));
		}

		public Point ToControl(PointF point)
		{
			return Point.Round(ToControlF(point));
		}

		public Rectangle ToControl(RectangleF rect)
		{
			RectangleF r = ToControlF(rect);
			return Rectangle.FromLTRB((int)Math.Floor(r.Left), (int)Math.Floor(r.Top), (int)Math.Ceiling(r.Right), (int)Math.Ceiling(r.Bottom));
		}

		public Size ToControl(SizeF size)
		{
			SizeF unit = PixelsPerUnit;
			return Size.Ceiling(new SizeF(size.Width * unit.Width, size.Height * unit.Height));
		}

		#endregion

		#region scrolling

		public PointF GetCenter()
		{
			RectangleF area = AutoScrollArea;
			return new PointF(area.X + area.Width / 2, area.Y + area.Height / 2);
		}

		public void Center(PointF point)
		{
			SizeF visible = AutoScrollArea.Size;
			SetPosition(new PointF(point.X - visible.Width / 2, point.Y - visible.Height / 2));
		}

		/// <summary>Scrolls as little as needed to show the page rectangle.</summary>
		public void ScrollToVisible(RectangleF rect)
		{
			RectangleF area = AutoScrollArea;
			PointF p = area.Location;
			if (rect.Right > area.Right)
				p.X += rect.Right - area.Right;
			if (rect.Left < p.X)
				p.X = rect.Left;
			if (rect.Bottom > area.Bottom)
				p.Y += rect.Bottom - area.Bottom;
			if (rect.Top < p.Y)
				p.Y = rect.Top;
			SetPosition(p);
		}

		/// <summary>Scrolls by the given fractions of the visible width and height.</summary>
		public void PropertionalScroll(float dx, float dy)
		{
			RectangleF area = AutoScrollArea;
			SetPosition(new PointF(area.X + dx * area.Width, area.Y + dy * area.Height));
		}

		public void SuspendMoveChildren()
		{
			_suspendMoveChildren++;
		}

		public void ResumeMoveChildren()
		{
			_suspendMoveChildren = Math.Max(0, _suspendMoveChildren - 1);
		}

		public bool IsMoveChildrenSuspended
		{
			get { return _suspendMoveChildren > 0; }
		}

		PointF _movedFrom;

		void SetPosition(PointF p)
		{
			SizeF visible = ToClient(DisplayRectangle.Size);
			p.X = Math.Max(0, Math.Min(p.X, _minSize.Width - visible.Width));
			p.Y = Math.Max(0, Math.Min(p.Y, _minSize.Height - visible.Height));
			if (p == _position)
				return;
			_movedFrom = _position;
			_position = p;
			UpdateScrollBars();
			Invalidate();
			OnScrolled();
		}

		/// <summary>Moves the child controls with the page, then raises Scrolled.</summary>
		protected virtual void OnScrolled()
		{
			if (!IsMoveChildrenSuspended)
			{
				Size delta = ToControl(new SizeF(Math.Abs(_position.X - _movedFrom.X), Math.Abs(_position.Y - _movedFrom.Y)));
				int dx = _position.X > _movedFrom.X ? -delta.Width : delta.Width;
				int dy = _position.Y > _movedFrom.Y ? -delta.Height : delta.Height;
				foreach (Control child in Controls)
					if (child != _hScroll && child != _vScroll)
						child.Location += new Size(dx, dy);
			}
			_movedFrom = _position;
			if (Scrolled != null)
				Scrolled(this, EventArgs.Empty);
		}

		void UpdateScrollBars()
		{
			if (_updatingBars)
				return;
			_updatingBars = true;
			Size page = ToControl(new SizeF(_minSize));
			Size client = ClientSize;
			bool h = AutoScroll && _hPolicy != ScrollBarPolicy.AlwaysOff && (_hPolicy == ScrollBarPolicy.AlwaysOn || page.Width > client.Width);
			bool v = AutoScroll && _vPolicy != ScrollBarPolicy.AlwaysOff && (_vPolicy == ScrollBarPolicy.AlwaysOn || page.Height > client.Height);
			_hScroll.Visible = h;
			_vScroll.Visible = v;
			Rectangle d = DisplayRectangle;
			_hScroll.SetBounds(0, client.Height - _hScroll.Height, d.Right, _hScroll.Height);
			_vScroll.SetBounds(client.Width - _vScroll.Width, 0, _vScroll.Width, d.Bottom);
			Size position = ToControl(new SizeF(_position.X, _position.Y));
			SetBar(_hScroll, page.Width, d.Width, position.Width);
			SetBar(_vScroll, page.Height, d.Height, position.Height);
			_updatingBars = false;
		}

		static void SetBar(ScrollBar bar, int total, int visible, int value)
		{
			bar.Minimum = 0;
			bar.Maximum = Math.Max(0, total);
			bar.LargeChange = Math.Max(1, visible);
			bar.SmallChange = Math.Max(1, visible / 10);
			bar.Value = Math.Max(0, Math.Min(value, Math.Max(0, total - visible + 1)));
		}

		void OnScrollBarMoved()
		{
			if (_updatingBars)
				return;
			SizeF p = ToClient(new Size(_hScroll.Visible ? _hScroll.Value : 0, _vScroll.Visible ? _vScroll.Value : 0));
			SetPosition(new PointF(_hScroll.Visible ? p.Width : _position.X, _vScroll.Visible ? p.Height : _position.Y));
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdateScrollBars();
			SetPosition(_position);
		}

		#endregion

		#region mouse and keys

		protected override void OnMouseDown(MouseEventArgs e)
		{
			MouseDownPoint = e.Location;
			_lastDragPoint = e.Location;
			if (CanSelect)
				Focus();
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			bool scroll = (IsMouseScroll && e.Button == MouseButtons.Left) || (AllowRightMouseScroll && e.Button == MouseButtons.Right);
			if (scroll)
			{
				SizeF d = ToClient(new Size(Math.Abs(e.X - _lastDragPoint.X), Math.Abs(e.Y - _lastDragPoint.Y)));
				SetPosition(new PointF(_position.X + (e.X < _lastDragPoint.X ? d.Width : -d.Width),
					_position.Y + (e.Y < _lastDragPoint.Y ? d.Height : -d.Height)));
			}
			_lastDragPoint = e.Location;
			base.OnMouseMove(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if (IsWheelZoom && (ModifierKeys & Keys.Control) != 0)
				Zoom = Zoom * (e.Delta > 0 ? 1.1f : 1 / 1.1f);
			else if ((ModifierKeys & Keys.Shift) != 0)
				PropertionalScroll(-e.Delta / 1200f, 0);
			else
				PropertionalScroll(0, -e.Delta / 1200f);
			base.OnMouseWheel(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (IsKeyNavigate && e.Modifiers == Keys.None)
			{
				switch (e.KeyCode)
				{
					case Keys.Left: PropertionalScroll(-0.1f, 0); e.Handled = true; break;
					case Keys.Right: PropertionalScroll(0.1f, 0); e.Handled = true; break;
					case Keys.Up: PropertionalScroll(0, -0.1f); e.Handled = true; break;
					case Keys.Down: PropertionalScroll(0, 0.1f); e.Handled = true; break;
					case Keys.PageUp: PropertionalScroll(0, -0.9f); e.Handled = true; break;
					case Keys.PageDown: PropertionalScroll(0, 0.9f); e.Handled = true; break;
				}
			}
			base.OnKeyDown(e);
		}

		#endregion

		#region dragging and printing

		/// <summary>Drags the value out of this view, showing the dragging form's image if it has one.</summary>
		public virtual DragDropEffects StartDraging(DragDropEffects effect, object value)
		{
			IsDraging = true;
			try
			{
				if (DragingForm.Image != null)
				{
					DragingForm.MoveToMouse();
					DragingForm.Show();
				}
				return DoDragDrop(value, effect);
			}
			finally
			{
				DragingForm.Hide();
				IsDraging = false;
			}
		}

		/// <summary>Drags the value, showing the dragging form's image over the page rectangle that is dragged.</summary>
		public DragDropEffects StartDraging(DragDropEffects effect, object value, Rectangle bounds)
		{
			DragingForm.MouseOffset = new Size(ToControl(bounds).Location - new Size(PointToClient(Control.MousePosition)));
			return StartDraging(effect, value);
		}

		protected override void OnGiveFeedback(GiveFeedbackEventArgs gfbevent)
		{
			if (DragingForm.Visible)
				DragingForm.MoveToMouse();
			base.OnGiveFeedback(gfbevent);
		}

		/// <summary>Paints the page for printing or for an image; the default paints as on screen.</summary>
		protected virtual void OnPrint(PaintEventArgs e)
		{
			OnPaint(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (BorderStyle != BorderStyle.None)
				ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, BorderStyle == BorderStyle.FixedSingle ? Border3DStyle.Flat : Border3DStyle.Sunken);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _dragingForm != null)
				_dragingForm.Dispose();
			base.Dispose(disposing);
		}

		#endregion
	}
}
