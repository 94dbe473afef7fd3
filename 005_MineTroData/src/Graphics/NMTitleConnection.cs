/*
 * Draws the connector between a mind map's root and one branch's main graphic, and moves that
 * graphic along when the root moves. The connector holds its child graphic both as a reference and
 * as a graphic number. Only the number is written to and read from XML, and the reference is
 * looked up again from the map the first time it is needed. Setting Branch picks the branch's main
 * graphic as the child and then calls UpdateBounds. UpdateBounds records a fresh AutoDragInfo
 * snapshot, and AutoDragChild later compares the current positions against that snapshot.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Xml.XPath;
using MineTro.Data.Utils;
using MineTro.Utils;

namespace MineTro.Data.Graphics;

[Serializable]
public class NMTitleConnection : ConnectionGraphic
{
	/// <summary>
	/// Snapshot of where the root connection point and the child graphic sat when UpdateBounds last
	/// ran; AutoDrag compares a new snapshot against it to detect a root move.
	/// </summary>
	[Serializable]
	private class AutoDragInfo
	{
		private bool IsLeftOfRoot;

		private NMMapBranch Branch;

		private PointF RootPoint;

		private PointF ChildPoint;

		private RectangleF RootBounds;

		private RectangleF ChildBounds;

		public bool IsValid => Branch != null && Branch.Map != null;

		public AutoDragInfo(NMTitleConnection con)
		{
			Update(con);
		}

		public void Update(NMTitleConnection con)
		{
			Branch = con.Branch;
			IsLeftOfRoot = Branch != null && Branch.IsLeftOfRoot;
			if (IsValid)
			{
				RootPoint = con.GetRootPoint();
				RootBounds = Branch.Map.Root.BranchBounds;
				ChildPoint = con.GetChildPoint();
				ChildBounds = Branch.MainGraphic.Bounds;
			}
		}

		/// <summary>
		/// Returns true only when the branch is the same and the child's bounds are unchanged, so a
		/// child the user moved is not dragged. In that case the child moves by the root point's
		/// shift; for example, a root point going from (100,100) to (130,90) moves the child by
		/// (30,-10). The finally block always takes a new snapshot, so each call measures from the
		/// last call.
		/// </summary>
		public bool AutoDrag(NMTitleConnection con)
		{
			try
			{
				if (!IsValid)
				{
					return false;
				}
				AutoDragInfo autoDragInfo = new AutoDragInfo(con);
				if (autoDragInfo.Branch != Branch)
				{
					return false;
				}
				if (ChildBounds != autoDragInfo.ChildBounds)
				{
					return false;
				}
				float width = autoDragInfo.RootPoint.X - RootPoint.X;
				float height = autoDragInfo.RootPoint.Y - RootPoint.Y;
				SizeF sizeF = new SizeF(width, height);
				if (!sizeF.IsEmpty)
				{
					Branch.MainGraphic.Location += sizeF;
					return true;
				}
				return false;
			}
			finally
			{
				Update(con);
			}
		}
	}

	private AutoDragInfo _dragInfo;

	private int _connectedGraphicNumber;

	private NMGraphic _connectedGraphic;

	public override NMMapBranch Branch
	{
		get
		{
			return base.Branch;
		}
		internal set
		{
			base.Branch = value;
			ChildGraphic = ((Branch != null) ? Branch.MainGraphic : null);
			UpdateBounds();
		}
	}

	/// <summary>
	/// Created lazily, so the first access snapshots whatever state the connection has at that
	/// moment.
	/// </summary>
	private AutoDragInfo DragInfo
	{
		get
		{
			if (_dragInfo == null)
			{
				_dragInfo = new AutoDragInfo(this);
			}
			return _dragInfo;
		}
		set
		{
			_dragInfo = value;
		}
	}

	internal int ConnectedGraphicNumber
	{
		get
		{
			return _connectedGraphicNumber;
		}
		private set
		{
			_connectedGraphicNumber = value;
		}
	}

	/// <summary>
	/// After ReadXml only the number is known, so the first get resolves it through
	/// Map.FindGraphic. Resolution goes through the setter, which marks the connection dirty and
	/// records an undo step. A number of 0 means no child.
	/// </summary>
	public override NMGraphic ChildGraphic
	{
		get
		{
			if (_connectedGraphic == null && ConnectedGraphicNumber != 0 && Branch != null && Branch.Map != null)
			{
				ChildGraphic = Branch.Map.FindGraphic(ConnectedGraphicNumber);
			}
			return _connectedGraphic;
		}
		set
		{
			if (object.Equals(_connectedGraphic, value))
			{
				return;
			}
			// The undo action restores the previous graphic, and the event subscription moves from
			// the old graphic to the new one.
			using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ConnectedGraphic")))
			{
				IsDirty = true;
				NMGraphic oldValue = _connectedGraphic;
				UndoManager.Add(this, new SimpleAction(delegate
				{
					ChildGraphic = oldValue;
				}));
				if (_connectedGraphic != null)
				{
					_connectedGraphic.GraphicNumberChanged -= _connectedGraphic_GraphicNumberChanged;
				}
				_connectedGraphic = value;
				if (value == null)
				{
					ConnectedGraphicNumber = 0;
				}
				else
				{
					ConnectedGraphicNumber = value.GraphicNumber;
					_connectedGraphic.GraphicNumberChanged += _connectedGraphic_GraphicNumberChanged;
				}
				UpdateBounds();
				OnChildGraphicChanged(new GenericEventArgs<NMGraphic>(value));
			}
		}
	}

	public override bool CanHaveOverlay => true;

	/// <summary>
	/// The value comes from the child graphic, and assigned values are ignored.
	/// </summary>
	public override GraphicOverlayType OverlayTpe
	{
		get
		{
			return ChildGraphic.OverlayTpe;
		}
		set
		{
		}
	}

	public NMTitleConnection()
	{
	}

	public NMTitleConnection(RectangleF bounds)
		: base(bounds)
	{
	}

	/// <summary>
	/// Every bounds refresh resets the drag baseline, so later AutoDrag calls only react to moves
	/// made after it.
	/// </summary>
	internal override void UpdateBounds()
	{
		base.UpdateBounds();
		DragInfo.Update(this);
	}

	internal override void AutoDragChild()
	{
		// The IsUpdating guard stops re-entry while the child is being moved.
		if (IsUpdating)
		{
			return;
		}
		BeginUpdate();
		BeginAutoDrag();
		try
		{
			// When the child moved, each grandchild connection is asked to follow it.
			if (DragInfo.AutoDrag(this))
			{
				foreach (NMMapBranch child in Branch.Children)
				{
					(child.ConnectionGraphic as NMChildConnection).AutoDragChild(false);
				}
			}
			UpdateBounds();
		}
		finally
		{
			EndAutoDrag();
			EndUpdate();
		}
	}

	/// <summary>
	/// Keeps the stored number equal to the child's current number, so XML written later still
	/// refers to the same graphic.
	/// </summary>
	private void _connectedGraphic_GraphicNumberChanged(object sender, EventArgs e)
	{
		ConnectedGraphicNumber = ChildGraphic.GraphicNumber;
	}

	public PointF GetRootPoint()
	{
		// With no branch or map the result is (0,0), and the geometry degenerates to the origin.
		if (Branch == null || Branch.Map == null)
		{
			return default(PointF);
		}
		return Geometry.Middle(Branch.Map.Root.MainGraphic.Bounds);
	}

	public override RectSide GetChildSide()
	{
		if (ChildGraphic == null)
		{
			return RectSide.Left;
		}
		// For the natural styles a child right of the root is joined on its left side, facing the
		// root, and otherwise on its right side. Unlisted sides pick Top unless the child is above
		// its parent.
		switch (SideToChild)
		{
		case ConnectionSide.NoOverride:
		case ConnectionSide.Natural:
		case ConnectionSide.HorizontalSpread:
			if (ChildGraphic.Branch != null && !ChildGraphic.Branch.IsLeftOfRoot)
			{
				return RectSide.Left;
			}
			return RectSide.Right;
		case ConnectionSide.Left:
			return RectSide.Left;
		case ConnectionSide.Right:
			return RectSide.Right;
		case ConnectionSide.Top:
			return RectSide.Top;
		case ConnectionSide.Bottom:
			return RectSide.Bottom;
		default:
			if (ChildGraphic.Branch != null && !ChildGraphic.Branch.IsAboveParent)
			{
				return RectSide.Top;
			}
			return RectSide.Bottom;
		}
	}

	public PointF GetChildPoint()
	{
		if (ChildGraphic == null)
		{
			return default(PointF);
		}
		return ChildGraphic.GetConnectionPoint(GetChildSide());
	}

	public override GraphicsPath GetGraphicsPath()
	{
		GraphicsPath graphicsPath = new GraphicsPath();
		PointF rootPoint = GetRootPoint();
		PointF childPoint = GetChildPoint();
		switch (GetParentChildrenConnectionStyle())
		{
		// Besides the root-to-child line, adds a 1-unit stub pointing away from the root: +1 in X
		// for a branch right of the root, -1 otherwise.
		case ChildrenConnectionStyle.Straight:
			graphicsPath.AddLine(GetRootPoint(), childPoint);
			if (Branch != null)
			{
				childPoint.X += ((!Branch.IsRightOfRoot) ? (-1) : 1);
				graphicsPath.AddLine(GetChildPoint(), childPoint);
			}
			break;
		// Goes vertically to the child's Y, then horizontally to the child, and then retraces both
		// segments so the figure ends back at the root.
		case ChildrenConnectionStyle.Elbow:
		{
			PointF pointF = new PointF(rootPoint.X, childPoint.Y);
			graphicsPath.AddLine(rootPoint, pointF);
			graphicsPath.AddLine(pointF, childPoint);
			graphicsPath.AddLine(childPoint, pointF);
			graphicsPath.AddLine(pointF, rootPoint);
			break;
		}
		case ChildrenConnectionStyle.NoLine:
		case ChildrenConnectionStyle.Arc:
		case ChildrenConnectionStyle.RoundedElbow:
		case ChildrenConnectionStyle.ShearedElbow:
		case ChildrenConnectionStyle.Angle:
			break;
		// Bezier out to one corner of the base, a line across the base, and a Bezier back, which
		// gives a tapered shape.
		default:
		{
			GetPoints(out var point, out var point2, out var point3, out var controlPoint);
			graphicsPath.AddBezier(point, controlPoint, controlPoint, point2);
			graphicsPath.AddLine(point2, point3);
			graphicsPath.AddBezier(point3, controlPoint, controlPoint, point);
			break;
		}
		}
		return graphicsPath;
	}

	/// <summary>
	/// point1 and controlPoint start at the child point, and point2 and point3 start at the root
	/// point. The base points are moved 10 units each way along angle atan(w/h), where w and h are
	/// the width and height of the rectangle that Geometry.GetBounds gives for those two points.
	/// The control point moves 50 units horizontally toward the root. Example: child down and to
	/// the right with w=300 and h=400 gives cos 0.8 and sin 0.6, so point2 is at root+(-8,6) and
	/// point3 at root+(8,-6). That is a 20-unit base perpendicular to the (300,400) direction.
	/// </summary>
	public void GetPoints(out PointF point1, out PointF point2, out PointF point3, out PointF controlPoint)
	{
		point1 = default(PointF);
		point2 = default(PointF);
		point3 = default(PointF);
		controlPoint = default(PointF);
		PointF pointF = ((ChildGraphic != null) ? Geometry.Middle(ChildGraphic.Bounds) : default(PointF));
		point1 = (controlPoint = GetChildPoint());
		PointF rootPoint = GetRootPoint();
		point3 = (point2 = rootPoint);
		RectangleF bounds = Geometry.GetBounds(rootPoint, point1);
		if (pointF.X >= rootPoint.X)
		{
			if (pointF.Y >= rootPoint.Y)
			{
				controlPoint.X += -50f;
				float num = (float)Math.Atan(bounds.Width / bounds.Height);
				point2.X += -10f * (float)Math.Cos(num);
				point2.Y += 10f * (float)Math.Sin(num);
				point3.X += 10f * (float)Math.Cos(num);
				point3.Y += -10f * (float)Math.Sin(num);
			}
			else
			{
				controlPoint.X += -50f;
				float num = (float)Math.Atan(bounds.Width / bounds.Height);
				point2.X += -10f * (float)Math.Cos(num);
				point2.Y += -10f * (float)Math.Sin(num);
				point3.X += 10f * (float)Math.Cos(num);
				point3.Y += 10f * (float)Math.Sin(num);
			}
		}
		else if (pointF.Y >= rootPoint.Y)
		{
			controlPoint.X += 50f;
			float num = (float)Math.Atan(bounds.Width / bounds.Height);
			point2.X += -10f * (float)Math.Cos(num);
			point2.Y += -10f * (float)Math.Sin(num);
			point3.X += 10f * (float)Math.Cos(num);
			point3.Y += 10f * (float)Math.Sin(num);
		}
		else
		{
			controlPoint.X += 50f;
			float num = (float)Math.Atan(bounds.Width / bounds.Height);
			point2.X += -10f * (float)Math.Cos(num);
			point2.Y += 10f * (float)Math.Sin(num);
			point3.X += 10f * (float)Math.Cos(num);
			point3.Y += -10f * (float)Math.Sin(num);
		}
	}

	public override Color InheritedFillColor()
	{
		if (ChildGraphic == null)
		{
			return Color.Empty;
		}
		// A child that draws no fill passes on its stroke color, so the connector keeps a visible
		// color.
		if (!ChildGraphic.CanDrawFill())
		{
			return ChildGraphic.InheritedStrokeColor();
		}
		return ChildGraphic.InheritedFillColor();
	}

	public override Color InheritedStrokeColor()
	{
		if (ChildGraphic == null)
		{
			return Color.Empty;
		}
		return ChildGraphic.InheritedStrokeColor();
	}

	public override void ReadXml(XPathNavigator navigator)
	{
		base.ReadXml(navigator);
		// Only the number is restored here; the ChildGraphic getter resolves the graphic later.
		XPathNavigator xPathNavigator = navigator.SelectSingleNode("NMGraphic/connectedGraphicNumber");
		if (xPathNavigator != null)
		{
			ConnectedGraphicNumber = xPathNavigator.ValueAsInt;
		}
	}

	public override void WriteAdditionalXmlData(XmlWriter writer)
	{
		NMXmlHelper.WriteString(writer, "connectedGraphicNumber", ConnectedGraphicNumber.ToString());
	}
}
