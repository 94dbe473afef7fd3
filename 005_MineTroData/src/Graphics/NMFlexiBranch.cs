/*
 * Models a branch drawn as an open curve through six editable points: straight end pieces joined
 * by two Bezier curves that meet midway between the two intermediate points. Each point setter
 * records an undo action, invalidates the old drawing area and raises its change event. Outside a
 * BeginUpdate/EndUpdate batch, moving an inner end drags the matching end point, and moving an end
 * point shifts its inner end and recomputes Bounds. Setting Bounds either lays the points out
 * afresh or translates them. The path, hit-test path and drawing bounds are cached, and
 * FlexiUpdate drops them once EndUpdate leaves IsUpdating false; when a Branch is attached, its
 * enclosed text area's height widens the hit-test shape and the drawing bounds.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Xml.XPath;
using MineTro.Data.Utils;
using MineTro.Search;
using MineTro.Utils;
using MineTro.Utils.Drawing.Drawing2D;

namespace MineTro.Data.Graphics
{
	/// <summary>
	/// A flexible branch can be drawn in different shapes, and is therefore more flexible. 
	/// This can be used to represent several kinds of logic.
	/// </summary>
	[Serializable]
	public class NMFlexiBranch : NMGraphic
	{
		/// <summary>
		/// A GDI+ path cannot be serialized, so after deserialization this starts null and
		/// GetCachedPath rebuilds it on demand.
		/// </summary>
		[field: NonSerializedAttribute()]
		private GraphicsPath _cachedPath;

		/// <summary>
		/// Disposes both cached paths and marks the drawing bounds stale, so the next query
		/// rebuilds everything from the current points.
		/// </summary>
		protected internal override void ClearCaches()
		{
			base.ClearCaches();
			if (_cachedHitTestPath != null)
				_cachedHitTestPath.Dispose();
			if (_cachedPath != null)
				_cachedPath.Dispose();
			// The fields are nulled after disposing so the getters rebuild them instead of reading
			// PointCount from a disposed path.
			_cachedPath = null;
			_cachedHitTestPath = null;
			cachedDrawingBoundValid = false;
		}
		/// <summary>
		/// A path that is missing or has no points is treated as stale. The returned path stays
		/// owned by the cache, so callers must not dispose it.
		/// </summary>
		internal GraphicsPath GetCachedPath()
		{
			if (_cachedPath == null || _cachedPath.PointCount == 0)
				_cachedPath = GetGraphicsPath();
			return _cachedPath;
		}
		/// <summary>
		/// Builds a new open path: a line from LeftPoint to StraightLeft, then a Bezier from there
		/// to the midpoint, then a Bezier on to StraightRight, then a line to RightPoint. For
		/// example, Intermediate1 (10,0) and Intermediate2 (30,0) give a join point of (20,0). The
		/// caller owns the returned path.
		/// </summary>
		public override GraphicsPath GetGraphicsPath()
		{
			PointF	middle = Geometry.Middle(Intermediate1, Intermediate2);
			GraphicsPath path = new GraphicsPath();
			path.AddLine(LeftPoint, StraightLeft);
			path.AddBezier(StraightLeft, InnerEndLeft, Intermediate1, middle);
			path.AddBezier(middle, Intermediate2, InnerEndRight, StraightRight);
			path.AddLine(StraightRight, RightPoint);
			return path;
		}
		/// <summary>
		/// Holds the result of DrawingBounds; it is valid only while cachedDrawingBoundValid is
		/// true, and ClearCaches resets that flag.
		/// </summary>
		private RectangleF cachedDrawingBounds;
		private bool cachedDrawingBoundValid;
		/// <summary>
		/// Unions the box around all eight points, the hit-test path bounds with any shadow added,
		/// the base Bounds, and the point box stretched upward by the text height, then pads the
		/// result by 4 on every side. For example, a point box of (0,50,100,10) with a text height
		/// of 20 yields an upward strip of (0,30,100,30).
		/// </summary>
		public override RectangleF DrawingBounds()
		{
			if (cachedDrawingBoundValid)
				return this.cachedDrawingBounds;

			RectangleF r = Geometry.GetBounds(LeftPoint, StraightLeft,
											  InnerEndLeft, Intermediate1,
											  Intermediate2, InnerEndRight,
											  StraightRight, RightPoint);
			RectangleF hitTestBounds = GetHitTestPath().GetBounds();
			// When there is no Branch, the hit-test bounds stand in for the text area, so their
			// height sets the upward extension.
			RectangleF ethBounds = (Branch != null ? Branch.EnclosedTextArea.Bounds : hitTestBounds);
			RectangleF ethRect = r;
			ethRect.Y -= ethBounds.Height;
			ethRect.Height += ethBounds.Height;
			// The shadow copy of the hit-test bounds is moved by the shadow offset and grown by
			// the blur radius on each side, so redraws cover the blurred edge.
			GNUstep.AppKit.NSShadow shadow = InheritedShadow();
			if (shadow != null)
			{
				RectangleF shadowRect = hitTestBounds;
				shadowRect.Location += shadow.ShadowOffset();
				float radius = shadow.ShadowBlurRadius();
				shadowRect.Inflate(radius, radius);
				hitTestBounds = RectangleF.Union(hitTestBounds, shadowRect);
			}
			this.cachedDrawingBounds =
				RectangleF.Union(RectangleF.Union(RectangleF.Union(RectangleF.Union(ethBounds, r), hitTestBounds), Bounds), ethRect);
			this.cachedDrawingBounds.Inflate(4, 4);
			this.cachedDrawingBoundValid = true;
			return this.cachedDrawingBounds;
		}
		/// <summary>
		/// Knobs count only when the graphic is selected. Bounds is then extended upward only, by
		/// half the stroke plus 2: a stroke of 4 adds 4 above the top while the bottom stays put.
		/// </summary>
		public override bool HitTest(PointF point, bool isSel)
		{
			if (isSel && KnobAt(point) != NMKnob.None)
				return true;
			RectangleF r = Bounds;
			r.Height += StrokeWidth * 0.5f + 2;
			r.Y -= StrokeWidth * 0.5f + 2;
			if (r.Contains(point))
				return true;
			if (GetHitTestPath().IsVisible(point))
				return true;
			return false;
		}
		/// <summary>
		/// A rectangle that contains Bounds always hits. One that misses the padded DrawingBounds
		/// is rejected cheaply before the exact path test runs.
		/// </summary>
		public override bool HitTest(RectangleF rect)
		{
			if (rect.Contains(Bounds))
				return true;
			if (!rect.IntersectsWith(DrawingBounds()))
				return false;
			return Geometry.RectIntersectsPath(rect, GetHitTestPath());
		}
		[field: NonSerializedAttribute()]
		private GraphicsPath _cachedHitTestPath;
		/// <summary>
		/// Without a Branch, the stroke path itself is cached. With a Branch, a copy offset by
		/// minus the text height is reversed and appended connected, so the combined figure
		/// outlines the strip between the curve and that copy, and IsVisible and RectIntersectsPath
		/// test it as an area.
		/// </summary>
		public GraphicsPath GetHitTestPath()
		{
			if (_cachedHitTestPath == null || _cachedHitTestPath.PointCount == 0)
			{
				GraphicsPath path = GetGraphicsPath();
				if (Branch == null)
				{
					_cachedHitTestPath = path;
					return path;
				}
				using (GraphicsPath original = PathCrawler.Offset(path, -Branch.EnclosedTextArea.Bounds.Height))
				{
					// Reversing makes the appended copy run from the far end back to the start, so
					// the connecting segments join matching ends instead of crossing.
					original.Reverse();
					path.AddPath(original, true);
				}
				_cachedHitTestPath = path;
			}
			return _cachedHitTestPath;
		}
		/// <summary>
		/// Tests an 8×8 square centred on each point, in a fixed order; where squares overlap, the
		/// earlier point wins. For example, an InnerEndLeft at (10,10) claims the square from (6,6)
		/// to (14,14). Anything else falls through to the base knobs.
		/// </summary>
		public override NMKnob KnobAt(PointF point)
		{
			RectangleF r = RectangleF.Empty;
			r.Width = 8;
			r.Height = 8;
			r.X = InnerEndLeft.X - 4;
			r.Y = InnerEndLeft.Y - 4;
			if (r.Contains(point))
				return NMKnob.InnerEndLeft;
			r.X = LeftPoint.X - 4;
			r.Y = LeftPoint.Y - 4;
			if (r.Contains(point))
				return NMKnob.LeftPoint;
			r.X = InnerEndRight.X - 4;
			r.Y = InnerEndRight.Y - 4;
			if (r.Contains(point))
				return NMKnob.InnerEndRight;
			r.X = RightPoint.X - 4;
			r.Y = RightPoint.Y - 4;
			if (r.Contains(point))
				return NMKnob.RightPoint;
			r.X = Intermediate1.X - 4;
			r.Y = Intermediate1.Y - 4;
			if (r.Contains(point))
				return NMKnob.Intermediate1;
			r.X = Intermediate2.X - 4;
			r.Y = Intermediate2.Y - 4;
			if (r.Contains(point))
				return NMKnob.Intermediate2;
			return base.KnobAt(point);
		}
		/// <summary>
		/// Works in three passes. The first two clamp the target point for resize knobs; the third
		/// applies the move. Resize knobs go through the base implementation, and point knobs
		/// assign directly, so that point's setter and its cascade run.
		/// </summary>
		protected override void MoveWithKnobImpl(ref NMKnob knob, PointF point, bool natRatio)
		{
			RectangleF tightBounds = this.TightBounds();

			switch (knob)
			{
				case NMKnob.UpperLeft:
				case NMKnob.UpperMiddle:
				case NMKnob.UpperRight:
					// An upper edge may not drop below the top of TightBounds, and a lower edge
					// may not rise above its bottom, so the end points and text location stay
					// inside.
					if (point.Y > tightBounds.Y)
						point.Y = tightBounds.Y;
					break;
				case NMKnob.LowerLeft:
				case NMKnob.LowerMiddle:
				case NMKnob.LowerRight:
					if (point.Y < tightBounds.Bottom)
						point.Y = tightBounds.Bottom;
					break;
			}
			switch (knob)
			{
				case NMKnob.UpperLeft:
				case NMKnob.MiddleLeft:
				case NMKnob.LowerLeft:
					// A horizontal resize keeps at least LeftRightGap from the opposite tight
					// edge. For example, with tight Right 200 and a gap of 40, the left edge stops
					// at x = 160.
					if (point.X > tightBounds.Right - this.LeftRightGap)
						point.X = tightBounds.Right - this.LeftRightGap;
					break;
				case NMKnob.UpperRight:
				case NMKnob.MiddleRight:
				case NMKnob.LowerRight:
					if (point.X < tightBounds.Left + this.LeftRightGap)
						point.X = tightBounds.Left + this.LeftRightGap;
					break;
			}
			switch (knob)
			{
				case NMKnob.UpperLeft:
				case NMKnob.UpperMiddle:
				case NMKnob.UpperRight:
				case NMKnob.MiddleLeft:
				case NMKnob.MiddleRight:
				case NMKnob.LowerLeft:
				case NMKnob.LowerMiddle:
				case NMKnob.LowerRight:
					// The batch stops the Bounds setter from re-laying the points. Afterwards the
					// end points are snapped to the new left and right edges, keeping their own Y.
					BeginUpdate();
					try
					{
						base.MoveWithKnobImpl(ref knob, point, natRatio);
						this.LeftPoint = new PointF(Bounds.X, this.LeftPoint.Y);
						this.RightPoint = new PointF(Bounds.Right, this.RightPoint.Y);
					}
					finally
					{
						EndUpdate();
					}
					break;
				case NMKnob.LeftPoint:
					this.LeftPoint = point;
					break;
				case NMKnob.RightPoint:
					this.RightPoint = point;
					break;
				case NMKnob.Intermediate1:
					this.Intermediate1 = point;
					break;
				case NMKnob.Intermediate2:
					this.Intermediate2 = point;
					break;
				case NMKnob.InnerEndLeft:
					this.InnerEndLeft = point;
					break;
				case NMKnob.InnerEndRight:
					this.InnerEndRight = point;
					break;
			}
		}
		/// <summary>
		/// Lays all six points on the bottom edge of Bounds as one undo step. End points are set
		/// first because StraightLeft and StraightRight derive from them. For example, Bounds
		/// (0,0,100,20) with no Branch gives LeftPoint (0,20), InnerEndLeft (3,20), Intermediate1
		/// (9,20), Intermediate2 (91,20), InnerEndRight (97,20) and RightPoint (100,20).
		/// </summary>
		public void InitializePoints()
		{
			using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Bounds")))
			{
				// Inside the batch the point setters skip their clamps and cascades; FlexiUpdate
				// runs once at EndUpdate.
				BeginUpdate();
				try
				{
					RightPoint = new PointF(Bounds.Right, Bounds.Bottom);
					LeftPoint = new PointF(Bounds.X, Bounds.Bottom);
					InnerEndRight = new PointF(StraightRight.X - 3, Bounds.Bottom);
					InnerEndLeft = new PointF(StraightLeft.X + 3, Bounds.Bottom);
					Intermediate2 = new PointF(InnerEndRight.X - 6, Bounds.Bottom);
					Intermediate1 = new PointF(InnerEndLeft.X + 6, Bounds.Bottom);
				}
				finally
				{
					EndUpdate();
				}
			}
		}
		public override RectangleF Bounds
		{
			get { return base.Bounds; }
			set
			{
				// These flags are taken before assignment. pointChanged is true only for a pure
				// move, because a size change forces it false.
				bool prevBoundsEmpty = Geometry.IsEmpty(Bounds);
				bool sizeChanged = value.Size != Bounds.Size;
				bool pointChanged = !sizeChanged && value.Location != Bounds.Location;
				
				if (Bounds == value)
					return;
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Bounds")))
				{
					RectangleF prevBounds = base.Bounds;
					base.Bounds = value;
					// Skipped during batches and undo/redo, so UpdateBounds can set Bounds without
					// moving points, and undo can restore the points through their own recorded
					// actions.
					if (!IsUpdating && !this.IsUndoingOrRedoing)
					{
						try
						{
							BeginUpdate();
							// An empty previous bounds or a resize re-lays the points. A pure move
							// shifts all six by the same delta: moving from (0,0) to (5,10) adds
							// (5,10) to each.
							if (prevBoundsEmpty || !pointChanged)
							{
								InitializePoints();
							}
							else
							{
								SizeF delta = new SizeF(Bounds.X - prevBounds.X, Bounds.Y - prevBounds.Y);
								LeftPoint += delta;
								RightPoint += delta;
								InnerEndLeft += delta;
								InnerEndRight += delta;
								Intermediate1 += delta;
								Intermediate2 += delta;
							}
						}
						finally
						{
							EndUpdate();
						}
					}
				}
			}
		}
		/// <summary>
		/// The left and right sides always connect at the end points and ignore position. Top and
		/// bottom use the bounds-based overload, and any other side throws.
		/// </summary>
		public override PointF GetConnectionPoint(RectSide side, float position)
		{
			switch (side)
			{
				case RectSide.Left:
					return LeftPoint;

				case RectSide.Right:
					return RightPoint;

				case RectSide.Top:
				case RectSide.Bottom:
					return GetConnectionPoint(side, position, Bounds);

				default:
					throw new ArgumentOutOfRangeException("side");
			}
		}
		public NMFlexiBranch()
			: this(RectangleF.Empty)
		{
		}
		public NMFlexiBranch(RectangleF bounds)
			: base(bounds)
		{
		}
		/// <summary>
		/// Gets or sets a value indicating whether to flip the image horizontally.
		/// </summary>
		public override bool FlippedHorizontally
		{
			// Reads are always false and assignments are discarded, so this shape is never
			// mirrored; the vertical flag below behaves the same way.
			get { return false; }
			set { }
		}
		/// <summary>
		/// Gets or sets a value indicating whether to flip the image upside down.
		/// </summary>
		public override bool FlippedVertically
		{
			get { return false; }
			set { }
		}
		/// <summary>
		/// Fill is never drawn or enabled, because the shape is an open stroke.
		/// </summary>
		public override bool CanDrawFill()
		{
			return false;
		}
		public override bool DrawsFill
		{
			get { return false; }
			set { }
		}
		public override GRAPHIC_CLASS GraphicClass
		{
			get { return GRAPHIC_CLASS.FLEXIBRANCH; }
		}
		/// <summary>
		/// Adds the lengths of both straight end pieces plus 16. It is the least distance kept
		/// between LeftPoint and RightPoint, and the least width a resize may leave. For example,
		/// pieces of 20 and 10 give 46; with no Branch it is 16.
		/// </summary>
		private float LeftRightGap
		{
			get { return StraightLeft.X - LeftPoint.X + RightPoint.X - StraightRight.X + 16; }
		}
		public float YPositionForEnclosedTextArea
		{
			get { return Bounds.Bottom + 8; }
		}
		public float YPositionForRightEndGraphics
		{
			get { return RightPoint.Y - 3; }
		}
		public float YPositionForLeftEndGraphics
		{
			get { return LeftPoint.Y - 3; }
		}
		/// <summary>
		/// LeftPoint stays fixed. When growing from the left, the curve points move right with
		/// RightPoint, so the extra width opens up between the left end and the curve. Otherwise
		/// only RightPoint moves, widening the right straight piece.
		/// </summary>
		protected internal override void GrowBranchWidth(float delta, bool fromTheLeft)
		{
			BeginUpdate();
			try
			{
				base.GrowBranchWidth(delta, fromTheLeft);
				SizeF deltaSize = new SizeF(delta, 0);
				if (fromTheLeft)
				{
					this.InnerEndLeft += deltaSize;
					this.InnerEndRight += deltaSize;
					this.Intermediate1 += deltaSize;
					this.Intermediate2 += deltaSize;
				}
				this.RightPoint += deltaSize;
			}
			finally
			{
				EndUpdate();
			}
		}
		/// <summary>
		/// The least horizontal distance kept between a straight end and its inner end, enforced by
		/// the InnerEnd setters.
		/// </summary>
		private float StraightInnerGap
		{
			get { return 3; }
		}
		private PointF _leftPoint;
		public virtual PointF LeftPoint
		{
			get { return _leftPoint; }
			set
			{
				// The gap is measured from the current points before the change. The clamp then
				// keeps the point at least that far left of RightPoint: with RightPoint.X 100 and
				// a gap of 16, an X of 90 becomes 84.
				float gap = LeftRightGap;
				if (!IsUpdating && !IsUndoingOrRedoing)
				{
					if (value.X + gap > RightPoint.X)
						value.X = RightPoint.X - gap;
				}
				// The equality check runs after clamping, so a move that clamps back to the
				// current value records no undo and raises no event.
				if (Object.Equals(_leftPoint, value))
					return;
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "LeftPoint")))
				{
					IsDirty = true;
					this.OnInvalidateArea(DrawingBounds());
					PointF oldValue = _leftPoint;
					UndoManager.Add(this, new SimpleAction(() => this.LeftPoint = oldValue));
					_leftPoint = value;
					if (!IsUpdating && !IsUndoingOrRedoing)
					{
						try
						{
							BeginUpdate();
							// The inner end shifts by the same X delta so the curve travels with
							// the end. The batch stops the InnerEndLeft setter from cascading back
							// into this setter.
							InnerEndLeft += new SizeF(_leftPoint.X - oldValue.X, 0);
							UpdateBounds();
						}
						finally
						{
							EndUpdate();
						}
					}
					OnLeftPointChanged(new GenericEventArgs<PointF>(value));
				}
			}
		}
		protected virtual void OnLeftPointChanged(GenericEventArgs<PointF> e)
		{
			if (LeftPointChanged != null)
				LeftPointChanged(this, e);
		}
		public event EventHandler<GenericEventArgs<PointF>> LeftPointChanged;
		private PointF _rightPoint;
		public virtual PointF RightPoint
		{
			get { return _rightPoint; }
			set
			{
				// Mirrors LeftPoint: with LeftPoint.X 0 and a gap of 16, an X of 10 is raised to
				// 16.
				float gap = LeftRightGap;
				if (!IsUpdating && !IsUndoingOrRedoing)
				{
					if (value.X - gap < LeftPoint.X)
						value.X = LeftPoint.X + gap;
				}
				if (Object.Equals(_rightPoint, value))
					return;
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "RightPoint")))
				{
					IsDirty = true;
					this.OnInvalidateArea(DrawingBounds());
					PointF oldValue = _rightPoint;
					UndoManager.Add(this, new SimpleAction(() => this.RightPoint = oldValue));
					_rightPoint = value;
					if (!IsUpdating && !IsUndoingOrRedoing)
					{
						try
						{
							BeginUpdate();
							// The inner end shifts by the same X delta inside a batch, for the
							// same reason as on the left.
							InnerEndRight += new SizeF(_rightPoint.X - oldValue.X, 0);
							UpdateBounds();
						}
						finally
						{
							EndUpdate();
						}
					}
					OnRightPointChanged(new GenericEventArgs<PointF>(value));
				}
			}
		}
		protected virtual void OnRightPointChanged(GenericEventArgs<PointF> e)
		{
			if (RightPointChanged != null)
				RightPointChanged(this, e);
		}
		public event EventHandler<GenericEventArgs<PointF>> RightPointChanged;
		private PointF _intermediate1;
		public virtual PointF Intermediate1
		{
			get { return _intermediate1; }
			set
			{
				if (Object.Equals(_intermediate1, value))
					return;
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Intermediate1")))
				{
					IsDirty = true;
					this.OnInvalidateArea(DrawingBounds());
					PointF oldValue = _intermediate1;
					UndoManager.Add(this, new SimpleAction(() => this.Intermediate1 = oldValue));
					_intermediate1 = value;
					if (!IsUpdating && !IsUndoingOrRedoing)
					{
						// No other point depends on this one, so only the caches, repaint and
						// connections are refreshed.
						FlexiUpdate();
					}
					OnIntermediate1Changed(new GenericEventArgs<PointF>(value));
				}
			}
		}
		protected virtual void OnIntermediate1Changed(GenericEventArgs<PointF> e)
		{
			if (Intermediate1Changed != null)
				Intermediate1Changed(this, e);
		}
		public event EventHandler<GenericEventArgs<PointF>> Intermediate1Changed;
		private PointF _intermediate2;
		public virtual PointF Intermediate2
		{
			get { return _intermediate2; }
			set
			{
				if (Object.Equals(_intermediate2, value))
					return;
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Intermediate2")))
				{
					IsDirty = true;
					this.OnInvalidateArea(DrawingBounds());
					PointF oldValue = _intermediate2;
					UndoManager.Add(this, new SimpleAction(() => this.Intermediate2 = oldValue));
					_intermediate2 = value;
					if (!IsUpdating && !IsUndoingOrRedoing)
					{
						// As with Intermediate1, only the caches, repaint and connections are
						// refreshed.
						FlexiUpdate();
					}
					OnIntermediate2Changed(new GenericEventArgs<PointF>(value));
				}
			}
		}
		protected virtual void OnIntermediate2Changed(GenericEventArgs<PointF> e)
		{
			if (Intermediate2Changed != null)
				Intermediate2Changed(this, e);
		}
		public event EventHandler<GenericEventArgs<PointF>> Intermediate2Changed;

		/// <summary>
		/// FlexiUpdate runs only after the base call leaves IsUpdating false, so batched changes
		/// take effect together.
		/// </summary>
		public override void EndUpdate()
		{
			base.EndUpdate();
			if (!IsUpdating)
				FlexiUpdate();
		}
		/// <summary>
		/// Caches are cleared before DrawingBounds is called so the invalidated area reflects the
		/// new shape. Connections are told next, and the branch repositions its other graphics only
		/// when this graphic is its main one.
		/// </summary>
		private void FlexiUpdate()
		{
			this.ClearCaches();
			this.OnInvalidateArea(this.DrawingBounds());
			this.ConnectionPointsUpdated();
			if (this.Branch != null && this.Branch.MainGraphic == this)
			{
				this.Branch.RepositionOtherEnclosedGraphics();
			}
		}
		/// <summary>
		/// Spans LeftPoint.X to RightPoint.X horizontally. Vertically it keeps the current bounds
		/// and extends them to both end Ys, then unions in TightBounds. Assigning inside a batch
		/// keeps the Bounds setter from moving the points again.
		/// </summary>
		private void UpdateBounds()
		{
			float top = System.Math.Min(this.Bounds.Top, System.Math.Min(this.RightPoint.Y, this.LeftPoint.Y));
			float bottom = System.Math.Max(this.Bounds.Bottom, System.Math.Max(this.RightPoint.Y, this.LeftPoint.Y));
			RectangleF fromLTRB = RectangleF.FromLTRB(this.LeftPoint.X, top, this.RightPoint.X, bottom);
			fromLTRB = RectangleF.Union(fromLTRB, this.TightBounds());
			this.BeginUpdate();
			try
			{
				this.Bounds = fromLTRB;
			}
			finally
			{
				this.EndUpdate();
			}
		}
		/// <summary>
		/// The box around both end points and the text location, used as the clamp limits for
		/// resizing.
		/// </summary>
		private RectangleF TightBounds()
		{
			return Geometry.GetBounds(LeftPoint, RightPoint, this.GetTextLocation());
		}
		private PointF _innerEndLeft;
		public virtual PointF InnerEndLeft
		{
			// Y always follows LeftPoint. The stored Y matters only for carrying a newly assigned
			// Y over to LeftPoint.
			get { return new PointF(_innerEndLeft.X, LeftPoint.Y); }
			set
			{
				// There is no equality check here, so every assignment records an undo step and
				// raises the event.
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "InnerEndLeft")))
				{
					IsDirty = true;
					this.OnInvalidateArea(DrawingBounds());
					PointF oldValue = _innerEndLeft;
					UndoManager.Add(this, new SimpleAction(() => this.InnerEndLeft = oldValue));
					_innerEndLeft = value;
					if (!IsUpdating && !IsUndoingOrRedoing)
					{
						try
						{
							BeginUpdate();
							PointF tempLeft = LeftPoint;
							// If the inner end comes within StraightInnerGap of StraightLeft,
							// LeftPoint is pushed left by the shortfall. For example, with
							// StraightLeft.X 20 and a new X of 18, the limit is 23, so LeftPoint
							// moves left 5 and StraightLeft becomes 15, exactly 3 away.
							if (_innerEndLeft.X < StraightLeft.X + StraightInnerGap)
								tempLeft.X -= ((StraightLeft.X + StraightInnerGap) - _innerEndLeft.X);
							tempLeft.Y = _innerEndLeft.Y;
							LeftPoint = tempLeft;
							UpdateBounds();
						}
						finally
						{
							EndUpdate();
						}
					}
					OnInnerEndLeftChanged(new GenericEventArgs<PointF>(value));
				}
			}
		}
		protected virtual void OnInnerEndLeftChanged(GenericEventArgs<PointF> e)
		{
			if (InnerEndLeftChanged != null)
				InnerEndLeftChanged(this, e);
		}
		public event EventHandler<GenericEventArgs<PointF>> InnerEndLeftChanged;
		private PointF _innerEndRight;
		public virtual PointF InnerEndRight
		{
			// Y always follows RightPoint, and the stored Y is used only to move RightPoint
			// vertically.
			get { return new PointF(_innerEndRight.X, RightPoint.Y); }
			set
			{
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "InnerEndRight")))
				{
					IsDirty = true;
					this.OnInvalidateArea(DrawingBounds());
					PointF oldValue = _innerEndRight;
					UndoManager.Add(this, new SimpleAction(() => this.InnerEndRight = oldValue));
					_innerEndRight = value;
					if (!IsUpdating && !IsUndoingOrRedoing)
					{
						try
						{
							BeginUpdate();
							PointF tempRight = RightPoint;
							// Mirrors the left side: with StraightRight.X 80 and a new X of 79,
							// the limit is 77, so RightPoint moves right by 2.
							if (_innerEndRight.X > StraightRight.X - StraightInnerGap)
								tempRight.X += (_innerEndRight.X - (StraightRight.X - StraightInnerGap));
							tempRight.Y = _innerEndRight.Y;
							RightPoint = tempRight;
							UpdateBounds();
						}
						finally
						{
							EndUpdate();
						}
					}
					OnInnerEndRightChanged(new GenericEventArgs<PointF>(value));
				}
			}
		}
		protected virtual void OnInnerEndRightChanged(GenericEventArgs<PointF> e)
		{
			if (InnerEndRightChanged != null)
				InnerEndRightChanged(this, e);
		}
		public event EventHandler<GenericEventArgs<PointF>> InnerEndRightChanged;
		/// <summary>
		/// The point where the left straight piece ends. It sits right of LeftPoint by the width
		/// the branch reserves for its other enclosed graphics, and equals LeftPoint when there is
		/// no Branch.
		/// </summary>
		public PointF StraightLeft
		{
			get
			{
				if (Branch == null)
					return LeftPoint;
				return new PointF(LeftPoint.X + Branch.TotalWidthToAllowForOtherEnclosedGraphics(), LeftPoint.Y);
			}
		}
		/// <summary>
		/// The point where the right straight piece begins, left of RightPoint by the width of the
		/// suffix images, or RightPoint itself when there is no Branch.
		/// </summary>
		public PointF StraightRight
		{
			get
			{
				if (Branch == null)
					return RightPoint;
				return new PointF(RightPoint.X - Branch.TotalWidthForSuffixImages(), RightPoint.Y);
			}
		}
		public override void WriteAdditionalXmlData(XmlWriter writer)
		{
			NMXmlHelper.WritePointF(writer, "leftPoint", LeftPoint);
			NMXmlHelper.WritePointF(writer, "rightPoint", RightPoint);
			NMXmlHelper.WritePointF(writer, "intermediate1", Intermediate1);
			NMXmlHelper.WritePointF(writer, "intermediate2", Intermediate2);
			NMXmlHelper.WritePointF(writer, "innerEndLeft", InnerEndLeft);
			NMXmlHelper.WritePointF(writer, "innerEndRight", InnerEndRight);
			NMXmlHelper.WritePointF(writer, "straightLeft", StraightLeft);
			NMXmlHelper.WritePointF(writer, "straightRight", StraightRight);
		}
		/// <summary>
		/// Restores only the six stored points; the straight points follow from the end points. The
		/// whole read runs as one batch, so clamps and cascades are skipped and base.ReadXml can
		/// set Bounds without re-laying the points. Missing elements leave their current values.
		/// </summary>
		public override void ReadXml(XPathNavigator navigator)
		{
			this.BeginUpdate();
			try
			{
				base.ReadXml(navigator);
				XPathNavigator sub = navigator.SelectSingleNode("NMGraphic/leftPoint");
				if (sub != null)
					this.LeftPoint = NMXmlHelper.ReadPointF(sub.ReadSubtree());
				sub = navigator.SelectSingleNode("NMGraphic/rightPoint");
				if (sub != null)
					this.RightPoint = NMXmlHelper.ReadPointF(sub.ReadSubtree());
				sub = navigator.SelectSingleNode("NMGraphic/intermediate1");
				if (sub != null)
					this.Intermediate1 = NMXmlHelper.ReadPointF(sub.ReadSubtree());
				sub = navigator.SelectSingleNode("NMGraphic/intermediate2");
				if (sub != null)
					this.Intermediate2 = NMXmlHelper.ReadPointF(sub.ReadSubtree());
				sub = navigator.SelectSingleNode("NMGraphic/innerEndLeft");
				if (sub != null)
					this.InnerEndLeft = NMXmlHelper.ReadPointF(sub.ReadSubtree());
				sub = navigator.SelectSingleNode("NMGraphic/innerEndRight");
				if (sub != null)
					this.InnerEndRight = NMXmlHelper.ReadPointF(sub.ReadSubtree());
			}
			finally
			{
				this.EndUpdate();
			}
		}
		/// <summary>
		/// The enclosed text has no knobs, cannot be selected and has a fixed size, because its
		/// layout follows the curve.
		/// </summary>
		public override NMKnobMasks EnclosedTextKnobMask()
		{
			return NMKnobMasks.NoneMask;
		}
		public override bool CanTextBeSelected()
		{
			return false;
		}
		public override bool IsTextVariableSize()
		{
			return false;
		}
		/// <summary>
		/// Measures the cached path's width and subtracts the widths reserved at both ends. Branch
		/// is dereferenced, so it must be set. Only the crawler is disposed; the cache still owns
		/// the path.
		/// </summary>
		public override float GetTextFixedWidth(NMTextArea area)
		{
			GraphicsPath gp = GetCachedPath();
			PathCrawler crawler = new PathCrawler(gp);
			float width = crawler.Width;
			crawler.Dispose();
			width -= Branch.TotalWidthToAllowForOtherEnclosedGraphics();
			width -= Branch.TotalWidthForSuffixImages();
			return width;
		}
		public override RectangleF GetTextDrawingBounds()
		{
			return DrawingBounds();
		}
		public override PointF GetTextLocation()
		{
			// The first path point is LeftPoint, since the path starts with a line from it.
			PointF p = GetCachedPath().PathPoints[0];
			if (Branch == null)
				return p;
			RectangleF bounds = Branch.EnclosedTextArea.Bounds;
			// The text sits at the text area's X, with its bottom 3 above the left end: an end Y
			// of 50 with height 20 gives Y 27.
			return new PointF(bounds.X, p.Y - bounds.Height - 3);
		}
	}
}
