/*
 * Models a curved connector between two map graphics. It finds its end graphics lazily from stored
 * graphic numbers and runs two cubic Bezier segments through two draggable handle points. Each end
 * is clipped to the inflated bounds of its graphic, and optional triangular arrowheads are added.
 * Geometry changes end in UpdateBounds, which rebuilds the path and stores its bounds, so Bounds
 * is not set from outside. Property setters share one pattern: skip equal values, open an undo
 * group, mark dirty, register an undo lambda that calls the setter again, then raise events and
 * invalidate the drawn area. XML reading stores only graphic numbers and leaves the graphics to be
 * found on first access or through UpdateGraphicsFromNumbers.
 */
namespace MineTro.Data.Graphics {
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Xml;
	using System.Xml.XPath;
	using MineTro.Data.Utils;
	using MineTro.Utils;
	using MineTro.Utils.Collections.Generic;
	using MineTro.Utils.Logging;


	/// <summary>
	/// Represents a link between two <see cref="NMGraphic"/>s
	/// </summary>
	[Serializable]
	public class NMLinkLine : NMGraphic {

		/// <summary>
		/// Cached bounds of the full path, arrowheads included; written only through InternalBounds
		/// so each change is undoable and both the old and new areas get repainted.
		/// </summary>
		private RectangleF _internalBound;
		/// <summary>
		/// Stored identity of the start graphic; 0 means none, and a non-zero value paired with a
		/// null _startGraphic is resolved by the StartGraphic getter on first read.
		/// </summary>
		private int _startGraphicNumber;
		private int _endGraphicNumber;
		private NMGraphic _startGraphic;
		private NMGraphic _endGraphic;
		private float _startArrowLength;
		private float _startArrowWidth;
		private float _endArrowWidth;
		private float _endArrowLength;
		private LinkLineColorMode _colorMode;
		/// <summary>
		/// Handle points the curve runs through; when both are PointF.Empty the link has no handles
		/// yet and CalculateDefaultIntermediatePoints places them.
		/// </summary>
		private PointF _intermediatePoint1;
		private PointF _intermediatePoint2;
		private LinkLineArrowStyle _startArrowStyle;
		private LinkLineArrowStyle _endArrowStyle;


		#region Constructors

		public NMLinkLine()
			: this(new RectangleF()) {
		}

		/// <summary>
		/// Defaults come from NMPreferences. The order matters: the StrokeColor setter switches
		/// ColorMode to DefinedColor whenever the colour changes, so ColorMode is assigned after it
		/// to let the preferred mode stand.
		/// </summary>
		public NMLinkLine(RectangleF rect)
			: base(rect) {
			this.StartArrowLength = NMPreferences.Instance.LinkLineStartArrowLength;
			this.StartArrowWidth = NMPreferences.Instance.LinkLineStartArrowWidth;
			this.StartArrowStyle = NMPreferences.Instance.LinkLineStartArrowStyle;
			this.StartFilled = NMPreferences.Instance.LinkStartFilled;
			this.EndArrowLength = NMPreferences.Instance.LinkLineEndArrowLength;
			this.EndArrowWidth = NMPreferences.Instance.LinkLineEndArrowWidth;
			this.EndArrowStyle = NMPreferences.Instance.LinkLineEndArrowStyle;
			this.EndFilled = NMPreferences.Instance.LinkEndFilled;
			this.StrokeColor = NMPreferences.Instance.LineColor;
			this.ColorMode = NMPreferences.Instance.LinkColorMode;
			this.StrokeStyle = NMPreferences.Instance.LinkLineStyle;
			this.StrokeWidth = NMPreferences.Instance.LinkLineWidth;
		}
		#endregion


		#region GraphicsBase

		public override bool CanDrawFill() {
			return false;
		}

		/// <summary>
		/// The setter does nothing, so a link can never be switched to filling; DrawsStroke below
		/// likewise always reports true.
		/// </summary>
		public override bool DrawsFill {
			get { return false; }
			set { }
		}

		public override bool CanDrawStroke() {
			return true;
		}

		public override bool DrawsStroke {
			get { return true; }
			set { }
		}

		public override bool CanHaveReflection {
			get { return false; }
		}

		/// <summary>
		/// Detaching only removes the link from its map's LinkLines collection; with no branch or
		/// map there is nothing to remove it from.
		/// </summary>
		public override void Detach() {
			if ((Branch == null) || (Branch.Map == null))
				return;
			Branch.Map.LinkLines.Remove(this);
		}

		public override bool CanAdjustZOrder {
			get { return false; }
		}

		/// <summary>
		/// StartColor and EndColor borrow the inherited stroke colour of that end's graphic and
		/// fall to black when that end is unset; DefinedColor and unknown modes use StrokeColor
		/// unless it is Color.Empty, again falling back to black.
		/// </summary>
		public override Color InheritedStrokeColor() {
			switch (ColorMode) {
				case LinkLineColorMode.StartColor:
					if (StartGraphic != null)
						return StartGraphic.InheritedStrokeColor();
					break;
				case LinkLineColorMode.EndColor:
					if (EndGraphic != null)
						return EndGraphic.InheritedStrokeColor();
					break;
				case LinkLineColorMode.DefinedColor:
				default:
					if (!StrokeColor.IsEmpty)
						return StrokeColor;
					return Color.Black;
			}
			return Color.Black;
		}

		public override Color StrokeColor {
			get { return base.StrokeColor; }
			set {
				// A real colour change forces ColorMode to DefinedColor, so choosing a colour
				// overrides inheritance from the ends; assigning the current colour leaves the
				// mode untouched.
				if (base.StrokeColor != value) {
					ColorMode = LinkLineColorMode.DefinedColor;
					base.StrokeColor = value;
				}
			}
		}

		/// <summary>
		///  Called when we want to know if a point hits this line.
		/// </summary>
		public override bool HitTest(PointF point, bool isSelected) {
			// When selected, a hit on a handle counts even off the curve; KnobAt returns a
			// non-zero knob only for the two intermediate handles.
			if (isSelected && (KnobAt(point) != 0))
				return true;
			using (GraphicsPath gp = GetGraphicsPath()) {
				// Widening with a pen 5 units thicker than the stroke gives a click tolerance
				// around the curve; StrokeWidth 2, for example, is tested against a band 7 units
				// wide.
				using (Pen pen = new Pen(Color.Black, StrokeWidth + 5)) {
					gp.Widen(pen);
					return gp.IsVisible(point);
				}
			}
		}

		/// <summary>
		///  Called when we want to know if a rect intersects with this line.
		/// </summary>
		public override bool HitTest(RectangleF rect) {
			if (!CanBeSelected())
				return false;
			// Cheap bounding-box rejection before any path is built.
			if (!rect.IntersectsWith(Bounds))
				return false;

			using (GraphicsPath gp = GetGraphicsPath()) {
				// A rectangle enclosing the whole path selects it without checking individual
				// segments.
				if (rect.Contains(gp.GetBounds()))
					return true;
				// Flattening turns the Bezier segments into line segments, and the rectangle grows
				// by the same tolerance used for point hits; the link is hit if any vertex lies
				// inside or any pair of consecutive vertices crosses the rectangle.
				gp.Flatten();
				rect.Inflate(StrokeWidth + 5, StrokeWidth + 5);
				var points = gp.PathPoints;
				for (int i = 0; i < points.Length; i++) {
					if (rect.Contains(points[i]))
						return true;
					if ((i > 0) && Geometry.RectIntersectsSegment(rect, points[i - 1], points[i]))
						return true;
				}
				return false;
			}
		}

		public override NMKnob KnobAt(PointF point) {
			// Each handle owns an 8 by 8 square centred on it; IntermediatePoint1 at (100,50)
			// gives X from 96 to 104 and Y from 46 to 54. Handle 1 is tested first, so it wins
			// where the squares overlap.
			RectangleF rect = new RectangleF();
			rect.Width = 8f;
			rect.Height = 8f;
			rect.X = IntermediatePoint1.X - 4f;
			rect.Y = IntermediatePoint1.Y - 4f;
			if (rect.Contains(point))
				return NMKnob.Intermediate1;
			rect.X = IntermediatePoint2.X - 4f;
			rect.Y = IntermediatePoint2.Y - 4f;
			if (rect.Contains(point))
				return NMKnob.Intermediate2;
			return NMKnob.None;
		}

		protected override void MoveWithKnobImpl(ref NMKnob knob, PointF point, bool natRatio) {
			// Only the two handles can be dragged; any other knob leaves the link unchanged and
			// knob itself is never rewritten.
			switch (knob) {
				case NMKnob.Intermediate1:
					IntermediatePoint1 = point;
					break;
				case NMKnob.Intermediate2:
					IntermediatePoint2 = point;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Builds a straight preview line from gStart, either toward dragPoint (no end yet, or the
		/// end equals the start) or toward gEnd. A graphic that is its branch's main graphic is
		/// measured by the whole branch bounds, and every rectangle is inflated by 3.
		/// </summary>
		public static GraphicsPath GetLinePath(NMGraphic gStart, NMGraphic gEnd, PointF dragPoint) {
			if (gStart == null)
				throw new ArgumentNullException("startTempGraphic");

			var trueStartBounds = gStart == gStart.Branch.MainGraphic ? gStart.Branch.BranchBounds : gStart.Bounds;
			RectangleF startBounds = trueStartBounds;
			startBounds.Inflate(3, 3);
			RectangleF endBounds = startBounds;
			if (gEnd != null) {
				var trueEndBounds = gEnd == gEnd.Branch.MainGraphic ? gEnd.Branch.BranchBounds : gEnd.Bounds;
				endBounds = trueEndBounds;
				endBounds.Inflate(3, 3);
			}
			PointF startPoint = Geometry.Middle(startBounds);
			PointF targetPoint = (gEnd == null) || (gEnd == gStart) ? dragPoint : Geometry.Middle(endBounds);
			GraphicsPath gp = new GraphicsPath();
			// A target inside the start bounds gives a line from the start centre to dragPoint.
			if (startBounds.Contains(targetPoint)) {
				gp.AddLine(startPoint, dragPoint); // One item cases start overlap X
			} else if ((gEnd == null) || (gEnd == gStart)) {
				PointF intersect = Geometry.RectIntersectsSegmentAt(startBounds, startPoint, targetPoint);
				gp.AddLine(intersect, targetPoint);
			} else if (startBounds.IntersectsWith(endBounds)) {
				gp.AddLine(startPoint, targetPoint);
			} else {
				// Separate graphics: both ends are clipped to the rectangle borders so the line
				// spans only the gap between them.
				PointF sIntersect, eIntersect;
				sIntersect = Geometry.RectIntersectsSegmentAt(startBounds, startPoint, targetPoint);
				eIntersect = Geometry.RectIntersectsSegmentAt(endBounds, startPoint, targetPoint);
				gp.AddLine(sIntersect, eIntersect);
			}
			return gp;
		}

		/// <summary>
		/// Called when an attached graphic moves, with its bounds before the move. It does nothing
		/// during undo or redo, where the recorded handle and bounds changes are replayed on their
		/// own.
		/// </summary>
		internal void GraphicMoved(NMGraphic graphic, RectangleF oldBounds) {
			if (IsUndoingOrRedoing)
				return;
			if ((StartGraphic == null) || (EndGraphic == null))
				return;

			PointF oldPoint = Geometry.Middle(oldBounds);
			PointF newPoint = Geometry.Middle(graphic.Bounds);
			PointF otherPoint;
			if (graphic == StartGraphic)
				otherPoint = Geometry.Middle(EndGraphic.Bounds);
			else
				otherPoint = Geometry.Middle(StartGraphic.Bounds);
			// The handles go into a list so TryDragSpace can return adjusted positions relative to
			// the fixed other end. If it fails, or the link loops to one graphic, both handles
			// shift by the centre offset; a move from centre (10,10) to (40,30) adds (30,20) to
			// each.
			List<PointF> list = new List<PointF>();
			list.Add(IntermediatePoint1);
			list.Add(IntermediatePoint2);
			if ((StartGraphic == EndGraphic) || !Geometry.TryDragSpace(otherPoint, oldPoint, newPoint, list)) {
				SizeF d = Geometry.Deplacement(oldPoint, newPoint);
				IntermediatePoint1 += d;
				IntermediatePoint2 += d;
			} else {
				IntermediatePoint1 = list[0];
				IntermediatePoint2 = list[1];
			}

			// The handle setters skip unchanged values, so this call still refreshes bounds when
			// only the graphic moved, which shifts the clipped ends.
			UpdateBounds();
		}

		/// <summary>
		/// The graphic's bounds are inflated by 3 plus StrokeWidth, the whole branch being used for
		/// a branch's main graphic; (0,0,100,50) with StrokeWidth 2 becomes (-5,-5,110,60). A
		/// handle inside is used directly. Otherwise the crossing of the segment, then of the full
		/// line, from the middle toward the handle is tried, with the top-left corner as last
		/// resort. With no start graphic it returns the origin.
		/// </summary>
		public PointF GetStartPoint() {
			if (StartGraphic == null)
				return new PointF();
			RectangleF sg = StartGraphic.Branch != null && StartGraphic == StartGraphic.Branch.MainGraphic ? StartGraphic.Branch.BranchBounds : StartGraphic.Bounds;
			sg.Inflate(3 + StrokeWidth, 3 + StrokeWidth);
			PointF inter = IntermediatePoint1;
			if (sg.Contains(inter))
				return inter;
			PointF target;
			if (Geometry.RectIntersectsSegmentAt(sg, Geometry.Middle(sg), inter, out target)
				|| Geometry.RectIntersectsLineAt(sg, Geometry.Middle(sg), inter, out target, out var o2))
				return target;
			return sg.Location;
		}


		/// <summary>
		/// Mirror of GetStartPoint for the end graphic, aimed at IntermediatePoint2.
		/// </summary>
		public PointF GetEndPoint() {
			if (EndGraphic == null)
				return new PointF();
			RectangleF sg = EndGraphic.Branch != null && EndGraphic == EndGraphic.Branch.MainGraphic ? EndGraphic.Branch.BranchBounds : EndGraphic.Bounds;
			sg.Inflate(3 + StrokeWidth, 3 + StrokeWidth);
			PointF inter = IntermediatePoint2;
			if (sg.Contains(inter))
				return inter;
			PointF target;
			if (Geometry.RectIntersectsSegmentAt(sg, Geometry.Middle(sg), inter, out target)
				|| Geometry.RectIntersectsLineAt(sg, Geometry.Middle(sg), inter, out target, out var o2))
				return target;
			return sg.Location;
		}



		/// <summary>
		/// The curve is two cubic Beziers joined at the midpoint of the handles. The first uses a
		/// control point 20 units from start in the direction of IntermediatePoint1 plus that
		/// handle itself; the second mirrors this at the end, so each end leaves its graphic
		/// heading toward its own handle.
		/// </summary>
		public override GraphicsPath GetGraphicsPath() {
			GraphicsPath gp = new GraphicsPath();
			PointF start = GetStartPoint(), end = GetEndPoint();

			// An end sharing its handle's X coordinate is nudged by half a unit, the same nudge
			// CreateStartArrow and CreateEndArrow apply, so the arrowheads sit on the same points
			// as the curve ends.
			if (start.X == IntermediatePoint1.X)
				start.X += 0.5f;
			if (end.X == IntermediatePoint2.X)
				end.X += 0.5f;

			SizeF startDeplacement = Geometry.Deplacement(start, IntermediatePoint1);
			double startTheta = Math.Atan2(startDeplacement.Height, startDeplacement.Width);
			PointF startNextPoint = start + new SizeF((float)(20 * Math.Cos(startTheta)), (float)(20 * Math.Sin(startTheta)));
			PointF middle = Geometry.Middle(IntermediatePoint1, IntermediatePoint2);
			gp.AddBezier(start, startNextPoint, IntermediatePoint1, middle);

			SizeF endDeplacement = Geometry.Deplacement(end, IntermediatePoint2);
			double endTheta = Math.Atan2(endDeplacement.Height, endDeplacement.Width);
			PointF endNextPoint = end + new SizeF((float)(20 * Math.Cos(endTheta)), (float)(20 * Math.Sin(endTheta)));
			gp.AddBezier(middle, IntermediatePoint2, endNextPoint, end);

			//Add Arrow
			using (GraphicsPath startArrow = CreateStartArrow()) {
				// Arrowheads are appended as separate figures with connect false, so they are not
				// joined to the curve; a style that yields no points adds nothing.
				if (startArrow.PointCount > 0)
					gp.AddPath(startArrow, false);
			}
			using (GraphicsPath endArrow = CreateEndArrow()) {
				if (endArrow.PointCount > 0)
					gp.AddPath(endArrow, false);
			}
			return gp;
		}

		/// <summary>
		/// Atan2 gets X and Y swapped here, giving an angle measured from the +Y axis, which
		/// matches CreateArrowStyleArrow using Sin for X and Cos for Y; the tip sits on the start
		/// point and the base lies toward IntermediatePoint1.
		/// </summary>
		public GraphicsPath CreateStartArrow() {
			PointF ptStart = GetStartPoint();
			if (ptStart.X == IntermediatePoint1.X)
				ptStart.X += 0.5f;
			SizeF deplacement = Geometry.Deplacement(ptStart, IntermediatePoint1);
			double theta = Math.Atan2(deplacement.Width, deplacement.Height);
			return CreateArrow(StartArrowStyle, ptStart, theta, StartArrowLength, StartArrowWidth);
		}

		/// <summary>
		/// Same as CreateStartArrow, aimed from the end point toward IntermediatePoint2.
		/// </summary>
		public GraphicsPath CreateEndArrow() {
			PointF ptEnd = GetEndPoint();
			if (ptEnd.X == IntermediatePoint2.X)
				ptEnd.X += 0.5f;
			SizeF deplacement = Geometry.Deplacement(ptEnd, IntermediatePoint2);
			double theta = Math.Atan2(deplacement.Width, deplacement.Height);
			return CreateArrow(EndArrowStyle, ptEnd, theta, EndArrowLength, EndArrowWidth);
		}

		/// <summary>
		/// Only the Arrow style produces geometry. Oval, Rectangle and Diamond are logged as errors
		/// and, like None and unknown values, return an empty path, which callers detect through
		/// PointCount.
		/// </summary>
		public static GraphicsPath CreateArrow(LinkLineArrowStyle style, PointF p, double angle, float length, float width) {
			switch (style) {
				case LinkLineArrowStyle.Arrow:
					return CreateArrowStyleArrow(p, angle, length, width);
				case LinkLineArrowStyle.Oval:
				case LinkLineArrowStyle.Rectangle:
				case LinkLineArrowStyle.Diamond:
					Logger.Shared.Log(LogSeverity.Error, "Dont know how to draw this Arrowstyle", style);
					return new GraphicsPath();
				case LinkLineArrowStyle.None:
				default:
					return new GraphicsPath();
			}
		}

		/// <summary>
		/// Builds a closed triangle with its tip at p and both base corners at distance length from
		/// p, turned by plus and minus atan((width/2)/length) around angle. With angle 0, length 10
		/// and width 6 the turn is about 0.2915, giving corners near (p.X+2.87, p.Y+9.58) and
		/// (p.X-2.87, p.Y+9.58), so the base is about 5.75 wide, not exactly 6.
		/// </summary>
		private static GraphicsPath CreateArrowStyleArrow(PointF p, double angle, float length, float width) {
			GraphicsPath gp = new GraphicsPath();
			gp.StartFigure();
			double theta = Math.Atan2(width / 2, length);
			var p1 = new PointF(p.X + (float)Math.Sin(angle + theta) * length, p.Y + (float)Math.Cos(angle + theta) * length);
			var p2 = new PointF(p.X + (float)Math.Sin(angle - theta) * length, p.Y + (float)Math.Cos(angle - theta) * length);
			gp.AddPolygon(new[] { p, p1, p2 });
			gp.CloseFigure();
			return gp;
		}

		#endregion


		/// <summary>
		/// Assignments are ignored; the value is derived from the path through UpdateBounds.
		/// </summary>
		public override RectangleF Bounds {
			get { return InternalBounds; }
			set { }
		}

		/// <summary>
		/// The parent is the branch taken from the start graphic; assignments are ignored.
		/// </summary>
		public override ElementBase ParentElement {
			get { return Branch; }
			protected set { }
		}

		private RectangleF InternalBounds {
			get { return _internalBound; }
			// The old drawing area is invalidated before the change and the new one after, so both
			// repaint; the undo entry restores the previous rectangle through this same setter,
			// which clears caches again.
			set {
				OnInvalidateArea(DrawingBounds());
				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "Bounds"))) {
					RectangleF old = InternalBounds;
					UndoManager.Add(this, () => InternalBounds = old);
					_internalBound = value;
				}
				ClearCaches();
				OnInvalidateArea(DrawingBounds());
			}
		}

		internal void UpdateBounds() {
			// Skipped during undo or redo because the InternalBounds undo entry restores the
			// bounds itself.
			if (IsUndoingOrRedoing)
				return;
			using (GraphicsPath gp = GetGraphicsPath())
				InternalBounds = gp.GetBounds();
		}

		private void CalculateDefaultIntermediatePoints() {
			if ((StartGraphic == null) || (EndGraphic == null))
				return;

			PointF start, end;
			if (IntermediatePoint1.IsEmpty && IntermediatePoint2.IsEmpty) {
				// Linked graphics and graphics without a branch are measured by their own bounds;
				// others use the whole branch bounds.
				start = Geometry.Middle(StartGraphic.IsLinkedGraphics || StartGraphic.Branch == null ? StartGraphic.Bounds : StartGraphic.Branch.BranchBounds);
				end = Geometry.Middle(EndGraphic.IsLinkedGraphics || EndGraphic.Branch == null ? EndGraphic.Bounds : EndGraphic.Branch.BranchBounds);
				if (StartGraphic != EndGraphic) {
					float dx = end.X - start.X;
					float dy = end.Y - start.Y;
					dx /= 3;
					dy /= 3;

					IntermediatePoint1 = new PointF(start.X + dx, start.Y + dy);
					IntermediatePoint2 = new PointF(start.X + 2 * dx, start.Y + 2 * dy);
				} else {
					float top = StartGraphic.Branch.BranchBounds.Y;
					float bottom = StartGraphic.Branch.BranchBounds.Bottom;
					float x = start.X < Geometry.Middle(StartGraphic.Branch.Map.Root.BranchBounds).X ? StartGraphic.Branch.BranchBounds.X - 30 : StartGraphic.Branch.BranchBounds.Right + 30;
					IntermediatePoint1 = new PointF(x, top);
					IntermediatePoint2 = new PointF(x, bottom);
				}
			}
			UpdateBounds();
		}


		#region Serializeable
		/// <summary>
		/// Written by the StartGraphic setter and ReadXml; the number-changed handler updates the
		/// field directly.
		/// </summary>
		internal int StartGraphicNumber {
			get { return _startGraphicNumber; }
			private set { _startGraphicNumber = value; }
		}

		internal int EndGraphicNumber {
			get { return _endGraphicNumber; }
			private set { _endGraphicNumber = value; }
		}

		public event EventHandler<GenericOldNewValueEventArgs<NMGraphic>> StartGraphicChanged;

		public virtual NMGraphic StartGraphic {
			get {
				// After loading only the number is known, so the first read with a map available
				// looks the graphic up and assigns it through the setter, which also hooks its
				// events.
				if ((_startGraphic == null) && (_startGraphicNumber != 0) && (Branch != null) && (Branch.Map != null))
					StartGraphic = Branch.Map.FindGraphic(_startGraphicNumber);
				return _startGraphic;
			}
			set {
				if (Equals(_startGraphic, value))
					return;

				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "StartGraphic"))) {
					IsDirty = true;
					var oldValue = _startGraphic;
					UndoManager.Add(this, () => StartGraphic = oldValue);

					// Handlers move from the old graphic to the new one, so a renumbered or
					// re-parented start graphic keeps the stored number and the link's branch in
					// step.
					if (_startGraphic != null) {
						_startGraphic.BranchChanged -= _startGraphic_BranchChanged;
						_startGraphic.GraphicNumberChanged -= _startGraphic_GraphicNumberChanged;
					}

					_startGraphic = value;

					if (_startGraphic != null) {
						_startGraphic.BranchChanged += _startGraphic_BranchChanged;
						_startGraphic.GraphicNumberChanged += _startGraphic_GraphicNumberChanged;
					}

					if (value != null) {
						StartGraphicNumber = value.GraphicNumber;
						Branch = StartGraphic.Branch;
					} else {
						// The link is removed from the map before Branch is cleared, since the map
						// is reached only through Branch. Handle 1 is reset so defaults can be
						// recalculated later.
						if ((Branch != null) && (Branch.Map != null))
							Branch.Map.LinkLines.Remove(this);
						StartGraphicNumber = 0;
						Branch = null;
						IntermediatePoint1 = PointF.Empty;
					}
					// An empty handle 1 means the link still needs default handles; otherwise only
					// the bounds need refreshing.
					if (IntermediatePoint1.IsEmpty)
						CalculateDefaultIntermediatePoints();
					else
						UpdateBounds();
					OnStartGraphicChanged(new GenericOldNewValueEventArgs<NMGraphic>(oldValue, value));
				}
			}
		}

		void _startGraphic_GraphicNumberChanged(object sender, EventArgs e) {
			_startGraphicNumber = StartGraphic.GraphicNumber;
		}

		void _startGraphic_BranchChanged(object sender, EventArgs e) {
			Branch = StartGraphic.Branch;
		}

		protected virtual void OnStartGraphicChanged(GenericOldNewValueEventArgs<NMGraphic> e) {
			if (StartGraphicChanged != null)
				StartGraphicChanged(this, e);
		}


		public event EventHandler<GenericOldNewValueEventArgs<NMGraphic>> EndGraphicChanged;

		/// <summary>
		/// Works like StartGraphic, but the link's branch comes from the start graphic, so only the
		/// end graphic's number changes are followed.
		/// </summary>
		public virtual NMGraphic EndGraphic {
			get {
				if ((_endGraphic == null) && (_endGraphicNumber != 0) && (Branch != null) && (Branch.Map != null))
					EndGraphic = Branch.Map.FindGraphic(_endGraphicNumber);
				return _endGraphic;
			}
			set {
				if (Equals(_endGraphic, value))
					return;

				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "EndGraphic"))) {
					IsDirty = true;
					NMGraphic oldValue = _endGraphic;
					UndoManager.Add(this, () => EndGraphic = oldValue);

					if (_endGraphic != null)
						_endGraphic.GraphicNumberChanged -= _endGraphic_GraphicNumberChanged;

					_endGraphic = value;

					if (_endGraphic != null)
						_endGraphic.GraphicNumberChanged += _endGraphic_GraphicNumberChanged;

					if (value != null) {
						EndGraphicNumber = value.GraphicNumber;
					} else {
						EndGraphicNumber = 0;
						// As with the start, clearing the end detaches the link from the map and
						// resets handle 2.
						if ((Branch != null) && (Branch.Map != null))
							Branch.Map.LinkLines.Remove(this);
						IntermediatePoint2 = PointF.Empty;
					}
					if (IntermediatePoint2.IsEmpty)
						CalculateDefaultIntermediatePoints();
					else
						UpdateBounds();
					OnEndGraphicChanged(new GenericOldNewValueEventArgs<NMGraphic>(oldValue, value));
				}
			}
		}

		void _endGraphic_GraphicNumberChanged(object sender, EventArgs e) {
			_endGraphicNumber = EndGraphic.GraphicNumber;
		}

		protected virtual void OnEndGraphicChanged(GenericOldNewValueEventArgs<NMGraphic> e) {
			if (EndGraphicChanged != null)
				EndGraphicChanged(this, e);
		}

		/// <summary>
		/// Resolves the end graphics after loading by scanning the map's graphics for the stored
		/// numbers; a number of 0 or an already set graphic counts as found. A self link matches
		/// one graphic for both ends. The scan stops once both are found, and unmatched numbers
		/// leave the ends null.
		/// </summary>
		internal void UpdateGraphicsFromNumbers(NMMap map) {
			bool foundStart = ((_startGraphicNumber == 0) || (_startGraphic != null));
			bool foundEnd = ((_endGraphicNumber == 0) || (_endGraphic != null));
			if (foundStart && foundEnd)
				return;

			foreach (NMGraphic graphic in map.AllGraphics(false)) {
				if (graphic.GraphicNumber == _startGraphicNumber) {
					StartGraphic = graphic;
					foundStart = true;
				}
				if (graphic.GraphicNumber == _endGraphicNumber) {
					EndGraphic = graphic;
					foundEnd = true;
				}

				if (foundStart && foundEnd)
					break;
			}
		}

		public event EventHandler<GenericEventArgs<float>> StartArrowLengthChanged;

		/// <summary>
		/// Equal values return early, so no undo step or event appears. Otherwise the change is
		/// grouped for undo, the link marked dirty, an undo lambda re-enters this setter with the
		/// old value, and the event is raised before the area is invalidated to repaint the arrow.
		/// </summary>
		public virtual float StartArrowLength {
			get { return _startArrowLength; }
			set {
				if (Equals(_startArrowLength, value))
					return;

				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "StartArrowLength"))) {
					IsDirty = true;
					float oldValue = _startArrowLength;
					UndoManager.Add(this, () => StartArrowLength = oldValue);
					_startArrowLength = value;

					OnStartArrowLengthChanged(new GenericEventArgs<float>(value));
					OnInvalidateArea(DrawingBounds());
				}
			}
		}

		protected virtual void OnStartArrowLengthChanged(GenericEventArgs<float> e) {
			if (StartArrowLengthChanged != null)
				StartArrowLengthChanged(this, e);
		}

		public event EventHandler<GenericEventArgs<float>> StartArrowWidthChanged;

		/// <summary>
		/// Same setter pattern as StartArrowLength; the width feeds the triangle's base spread in
		/// CreateArrowStyleArrow.
		/// </summary>
		public virtual float StartArrowWidth {
			get { return _startArrowWidth; }
			set {
				if (Equals(_startArrowWidth, value))
					return;

				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "StartArrowWidth"))) {
					IsDirty = true;
					float oldValue = _startArrowWidth;
					UndoManager.Add(this, () => StartArrowWidth = oldValue);
					_startArrowWidth = value;

					OnStartArrowWidthChanged(new GenericEventArgs<float>(value));
					OnInvalidateArea(DrawingBounds());
				}
			}
		}

		protected virtual void OnStartArrowWidthChanged(GenericEventArgs<float> e) {
			if (StartArrowWidthChanged != null)
				StartArrowWidthChanged(this, e);
		}

		public event EventHandler<GenericEventArgs<float>> EndArrowWidthChanged;

		public virtual float EndArrowWidth {
			get { return _endArrowWidth; }
			set {
				if (Equals(_endArrowWidth, value))
					return;

				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "EndArrowWidth"))) {
					IsDirty = true;
					float oldValue = _endArrowWidth;
					UndoManager.Add(this, () => EndArrowWidth = oldValue);
					_endArrowWidth = value;

					OnEndArrowWidthChanged(new GenericEventArgs<float>(value));
					OnInvalidateArea(DrawingBounds());
				}
			}
		}

		protected virtual void OnEndArrowWidthChanged(GenericEventArgs<float> e) {
			if (EndArrowWidthChanged != null)
				EndArrowWidthChanged(this, e);
		}

		public event EventHandler<GenericEventArgs<float>> EndArrowLengthChanged;

		public virtual float EndArrowLength {
			get { return _endArrowLength; }
			set {
				if (Equals(_endArrowLength, value))
					return;

				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "EndArrowLength"))) {
					IsDirty = true;
					float oldValue = _endArrowLength;
					UndoManager.Add(this, () => EndArrowLength = oldValue);
					_endArrowLength = value;

					OnEndArrowLengthChanged(new GenericEventArgs<float>(value));
					OnInvalidateArea(DrawingBounds());
				}
			}
		}

		protected virtual void OnEndArrowLengthChanged(GenericEventArgs<float> e) {
			if (EndArrowLengthChanged != null)
				EndArrowLengthChanged(this, e);
		}

		public event EventHandler<GenericEventArgs<LinkLineColorMode>> ColorModeChanged;

		public virtual LinkLineColorMode ColorMode {
			get { return _colorMode; }
			// InheritedStrokeColor depends on this mode, so the area is repainted; it is
			// invalidated once more after handlers have run.
			set {
				if (Equals(_colorMode, value))
					return;

				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ColorMode"))) {
					IsDirty = true;
					LinkLineColorMode oldValue = _colorMode;
					UndoManager.Add(this, () => ColorMode = oldValue);
					_colorMode = value;

					OnInvalidateArea(DrawingBounds());
					OnColorModeChanged(new GenericEventArgs<LinkLineColorMode>(value));
					OnInvalidateArea(DrawingBounds());
				}
			}
		}

		protected virtual void OnColorModeChanged(GenericEventArgs<LinkLineColorMode> e) {
			if (ColorModeChanged != null)
				ColorModeChanged(this, e);
		}



		public event EventHandler<GenericEventArgs<PointF>> IntermediatePoint1Changed;

		public virtual PointF IntermediatePoint1 {
			get { return _intermediatePoint1; }
			// Bounds are recomputed before the event fires, so handlers see the new extent; the
			// undo lambda re-enters this setter and recomputes them as well.
			set {
				if (Equals(_intermediatePoint1, value))
					return;

				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "IntermediatePoint1"))) {
					IsDirty = true;
					PointF oldValue = _intermediatePoint1;
					UndoManager.Add(this, () => IntermediatePoint1 = oldValue);
					_intermediatePoint1 = value;

					UpdateBounds();
					OnIntermediatePoint1Changed(new GenericEventArgs<PointF>(value));
				}
			}
		}

		protected virtual void OnIntermediatePoint1Changed(GenericEventArgs<PointF> e) {
			if (IntermediatePoint1Changed != null)
				IntermediatePoint1Changed(this, e);
		}

		public event EventHandler<GenericEventArgs<PointF>> IntermediatePoint2Changed;

		public virtual PointF IntermediatePoint2 {
			get { return _intermediatePoint2; }
			set {
				if (Equals(_intermediatePoint2, value))
					return;

				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "IntermediatePoint2"))) {
					IsDirty = true;
					PointF oldValue = _intermediatePoint2;
					UndoManager.Add(this, () => IntermediatePoint2 = oldValue);
					_intermediatePoint2 = value;

					UpdateBounds();
					OnIntermediatePoint2Changed(new GenericEventArgs<PointF>(value));
				}
			}
		}

		protected virtual void OnIntermediatePoint2Changed(GenericEventArgs<PointF> e) {
			if (IntermediatePoint2Changed != null)
				IntermediatePoint2Changed(this, e);
		}

		public event EventHandler<GenericEventArgs<LinkLineArrowStyle>> StartArrowStyleChanged;

		public virtual LinkLineArrowStyle StartArrowStyle {
			get { return _startArrowStyle; }
			set {
				if (Equals(_startArrowStyle, value))
					return;

				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "StartArrowStyle"))) {
					IsDirty = true;
					LinkLineArrowStyle oldValue = _startArrowStyle;
					UndoManager.Add(this, () => StartArrowStyle = oldValue);
					_startArrowStyle = value;

					OnStartArrowStyleChanged(new GenericEventArgs<LinkLineArrowStyle>(value));
					OnInvalidateArea(DrawingBounds());
				}
			}
		}

		protected virtual void OnStartArrowStyleChanged(GenericEventArgs<LinkLineArrowStyle> e) {
			if (StartArrowStyleChanged != null)
				StartArrowStyleChanged(this, e);
		}

		public event EventHandler<GenericEventArgs<LinkLineArrowStyle>> EndArrowStyleChanged;

		public virtual LinkLineArrowStyle EndArrowStyle {
			get { return _endArrowStyle; }
			set {
				if (Equals(_endArrowStyle, value))
					return;

				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "EndArrowStyle"))) {

					IsDirty = true;
					LinkLineArrowStyle oldValue = _endArrowStyle;
					UndoManager.Add(this, () => EndArrowStyle = oldValue);
					_endArrowStyle = value;

					OnEndArrowStyleChanged(new GenericEventArgs<LinkLineArrowStyle>(value));
					OnInvalidateArea(DrawingBounds());
				}
			}
		}

		protected virtual void OnEndArrowStyleChanged(GenericEventArgs<LinkLineArrowStyle> e) {
			if (EndArrowStyleChanged != null)
				EndArrowStyleChanged(this, e);
		}

		/// <summary>
		/// Initialised from preferences here and again in the constructor, where the setter's
		/// equality check makes the assignment a no-op when the values agree.
		/// </summary>
		private bool _endFilled = NMPreferences.Instance.LinkEndFilled;

		/// <summary>
		/// Routed event key registered once for the type; the event accessors store handlers under
		/// it, and OnEndFilledChanged raises through RaiseEvent rather than a delegate field.
		/// </summary>
		public static readonly NMEventKey EndFilledChangedEvent = RegisterEvent("EndFilledChangedEvent", typeof(NMLinkLine), typeof(EventHandler<GenericRoutedOldNewValueEventArgs<bool>>));

		public event EventHandler<GenericRoutedOldNewValueEventArgs<bool>> EndFilledChanged {
			add { AddHandler(EndFilledChangedEvent, value); }
			remove { RemoveHandler(EndFilledChangedEvent, value); }
		}

		public virtual bool EndFilled {
			get { return _endFilled; }
			set {
				if (Equals(_endFilled, value))
					return;

				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "EndFilled"))) {
					IsDirty = true;
					bool oldValue = _endFilled;
					UndoManager.Add(this, () => EndFilled = oldValue);
					_endFilled = value;

					OnEndFilledChanged(new GenericRoutedOldNewValueEventArgs<bool>(oldValue, value));
					OnInvalidateArea(DrawingBounds());
				}
			}
		}

		protected virtual void OnEndFilledChanged(GenericRoutedEventArgs<bool> e) {
			RaiseEvent(EndFilledChangedEvent, e);
		}





		private bool _startFilled = NMPreferences.Instance.LinkStartFilled;

		public static readonly NMEventKey StartFilledChangedEvent = RegisterEvent("StartFilledChangedEvent", typeof(NMLinkLine), typeof(EventHandler<GenericRoutedOldNewValueEventArgs<bool>>));

		public event EventHandler<GenericRoutedOldNewValueEventArgs<bool>> StartFilledChanged {
			add { AddHandler(StartFilledChangedEvent, value); }
			remove { RemoveHandler(StartFilledChangedEvent, value); }
		}

		public virtual bool StartFilled {
			get { return _startFilled; }
			set {
				if (Equals(_startFilled, value))
					return;

				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "StartFilled"))) {
					IsDirty = true;
					bool oldValue = _startFilled;
					UndoManager.Add(this, () => StartFilled = oldValue);
					_startFilled = value;

					OnStartFilledChanged(new GenericRoutedOldNewValueEventArgs<bool>(oldValue, value));
					OnInvalidateArea(DrawingBounds());
				}
			}
		}

		protected virtual void OnStartFilledChanged(GenericRoutedEventArgs<bool> e) {
			RaiseEvent(StartFilledChangedEvent, e);
		}

		#region XML-Export
		/// <summary>
		/// Each element is optional, and a missing one keeps the current value. Only graphic
		/// numbers are read; the graphics are resolved later by the StartGraphic and EndGraphic
		/// getters or UpdateGraphicsFromNumbers. Values pass through the public setters, so they
		/// record undo entries and raise events just like edits.
		/// </summary>
		public override void ReadXml(XPathNavigator navigator) {
			base.ReadXml(navigator);

			XPathNavigator iterator = null;

			iterator = navigator.SelectSingleNode("NMGraphic/startGraphicNumber");
			if (iterator != null)
				this.StartGraphicNumber = iterator.ValueAsInt;

			iterator = navigator.SelectSingleNode("NMGraphic/endGraphicNumber");if (iterator != null)
				this.EndGraphicNumber = iterator.ValueAsInt;
			
			iterator = navigator.SelectSingleNode("NMGraphic/startArrowLength");if (iterator != null)
				this.StartArrowLength = (float)iterator.ValueAsDouble;

			iterator = navigator.SelectSingleNode("NMGraphic/startArrowWidth");if (iterator != null)
				this.StartArrowWidth = (float)iterator.ValueAsDouble;

			iterator = navigator.SelectSingleNode("NMGraphic/endArrowLength");if (iterator != null)
				this.EndArrowLength = (float)iterator.ValueAsDouble;

			iterator = navigator.SelectSingleNode("NMGraphic/endArrowWidth");if (iterator != null)
				this.EndArrowWidth = (float)iterator.ValueAsDouble;

			iterator = navigator.SelectSingleNode("NMGraphic/colorMode");
			if (iterator != null)
				this.ColorMode = NMXmlHelper.EnumReader<LinkLineColorMode>.Read(iterator.ValueAsInt);


			iterator = navigator.SelectSingleNode("NMGraphic/intermediatePoint1");
			if (iterator != null)
				this.IntermediatePoint1 = NMXmlHelper.ReadPointF(iterator.ReadSubtree());

			iterator = navigator.SelectSingleNode("NMGraphic/intermediatePoint2");
			if (iterator != null)
				this.IntermediatePoint2 = NMXmlHelper.ReadPointF(iterator.ReadSubtree());

			iterator = navigator.SelectSingleNode("NMGraphic/startArrowStyle");
			if (iterator != null)
				this.StartArrowStyle = NMXmlHelper.EnumReader<LinkLineArrowStyle>.Read(iterator.ValueAsInt);

			iterator = navigator.SelectSingleNode("NMGraphic/endArrowStyle");
			if (iterator != null)
				this.EndArrowStyle = NMXmlHelper.EnumReader<LinkLineArrowStyle>.Read(iterator.ValueAsInt);

			iterator = navigator.SelectSingleNode("NMGraphic/endFilled");
			if (iterator != null)
				this.EndFilled = NMXmlHelper.ReadBoolean(iterator.ReadSubtree());

			iterator = navigator.SelectSingleNode("NMGraphic/startFilled");
			if (iterator != null)
				this.StartFilled = NMXmlHelper.ReadBoolean(iterator.ReadSubtree());
		}

		/// <summary>
		/// Enums are written as their integer values, matching the EnumReader calls in ReadXml, and
		/// the end graphics are stored by number only.
		/// </summary>
		public override void WriteAdditionalXmlData(XmlWriter writer) {
			NMXmlHelper.WriteString(writer, "startGraphicNumber", StartGraphicNumber.ToString());
			NMXmlHelper.WriteString(writer, "endGraphicNumber", EndGraphicNumber.ToString());
			NMXmlHelper.WriteFloat(writer, "startArrowLength", StartArrowLength);
			NMXmlHelper.WriteFloat(writer, "startArrowWidth", StartArrowWidth);
			NMXmlHelper.WriteFloat(writer, "endArrowLength", EndArrowLength);
			NMXmlHelper.WriteFloat(writer, "endArrowWidth", EndArrowWidth);
			NMXmlHelper.WriteString(writer, "colorMode", ((int)ColorMode).ToString());
			NMXmlHelper.WritePointF(writer, "intermediatePoint1", IntermediatePoint1);
			NMXmlHelper.WritePointF(writer, "intermediatePoint2", IntermediatePoint2);


			NMXmlHelper.WriteString(writer, "startArrowStyle", ((int)StartArrowStyle).ToString());
			NMXmlHelper.WriteString(writer, "endArrowStyle", ((int)EndArrowStyle).ToString());
			NMXmlHelper.WriteBoolean(writer, "startFilled", StartFilled);
			NMXmlHelper.WriteBoolean(writer, "endFilled", EndFilled);
		}
		#endregion
		#endregion
	}
}
