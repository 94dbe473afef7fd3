/*
 * Draws the connector between a branch's graphic and its parent branch's graphic, and moves the
 * child along when the parent moves. Parent and child are tracked both as object references and as
 * graphic numbers; only the numbers are written to and read from XML, and the references are
 * resolved lazily through the map's FindGraphic on first access. Assigning Branch fills both
 * references, each change going through an undoable setter that resubscribes to the graphic's
 * number changes and refreshes bounds. A private AutoDragInfo snapshots the connection points and
 * their offset on every UpdateBounds; AutoDragChild later replays that offset to reposition the
 * child, then recurses into the child branch's own children. Which side of each graphic the line
 * attaches to comes from the SideToParent and SideToChild overrides or from where the branches lie
 * relative to the root and to each other.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Xml.XPath;
using MineTro.Data.Utils;
using MineTro.Utils;

namespace MineTro.Data.Graphics
{
    [Serializable]
    public class NMChildConnection : ConnectionGraphic
    {
        #region Members

        /// <summary>
        /// Zero means no graphic. These numbers are what survive saving and loading and let the
        /// references below be found again.
        /// </summary>
        int _parentGraphicNumber = 0;
        int _childGraphicNumber = 0;

        /// <summary>
        /// Null until assigned or resolved from the numbers above.
        /// </summary>
        NMGraphic _parentGraphic;
        NMGraphic _childGraphic;

        /// <summary>
        /// Created on first use by DragInfo.
        /// </summary>
        AutoDragInfo _dragInfo = null;

        #endregion Members

        public NMChildConnection()
            : base()
        {
            DrawsFill = false;
        }

        public NMChildConnection(RectangleF bounds)
            : base(bounds)
        {
        }

        public override bool FlippedHorizontally
        {
            get
            {
                return false;
            }
            set
            {
                //can't flip
            }
        }

        public override bool FlippedVertically
        {
            get
            {
                return false;
            }
            set
            {
                //can't flip
            }
        }

        public override bool CanDrawFill()
        {
            return false;
        }

        public override bool DrawsFill
        {
            get
            {
                return false;
            }
            set
            {
                //must be ignored
            }
        }

        public override NMMapBranch Branch
        {
            get
            {
                return base.Branch;
            }
            // Order matters: base.Branch is assigned first because both lookups and UpdateBounds
            // read Branch. The parent is the parent branch's main graphic and the child is this
            // branch's own main graphic; both go through the undoable setters.
            internal set
            {
                base.Branch = value;

                ParentGraphic = Branch != null && Branch.Parent != null ? Branch.Parent.MainGraphic : null;
                ChildGraphic = Branch != null ? Branch.MainGraphic : null;
                UpdateBounds();
            }
        }

        #region Parent and Child Graphics

        #region Internal parent and Graphics

        internal Int32 ParentGraphicNumber
        {
            get { return _parentGraphicNumber; }
            private set { _parentGraphicNumber = value; }
        }

        internal Int32 ChildGraphicNumber
        {
            get { return _childGraphicNumber; }
            private set { _childGraphicNumber = value; }
        }

        #endregion Internal parent and Graphics

        public virtual NMGraphic ParentGraphic
        {
            get
            {
                // Lazy resolution after load: with only a saved number, the graphic is looked up
                // in the map and stored through the setter, which also subscribes to its number
                // changes. If FindGraphic returns null the setter returns early, so the lookup is
                // retried on later reads.
                if (_parentGraphic == null &&
                    ParentGraphicNumber != 0 &&
                    Branch != null &&
                    Branch.Map != null)
                {
                    ParentGraphic = Branch.Map.FindGraphic(ParentGraphicNumber);
                }

                return _parentGraphic;
            }
            set
            {
                // An equal value returns early, so re-resolving or reassigning the same graphic
                // records no undo step and raises no event.
                if (Object.Equals(_parentGraphic, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ParentGraphic")))
                {
                    IsDirty = true;
                    NMGraphic oldValue = _parentGraphic;

                    // The undo action captures the previous reference and restores it through this
                    // same setter, so undo also restores the number, the event subscription and
                    // the bounds.
                    UndoManager.Add(this, new SimpleAction(() => ParentGraphic = oldValue));

                    // Unsubscribing before switching stops a replaced parent from rewriting this
                    // connection's number when it is renumbered.
                    if (_parentGraphic != null)
                    {
                        _parentGraphic.GraphicNumberChanged -= _parentGraphic_GraphicNumberChanged;
                    }

                    _parentGraphic = value;

                    if (value == null)
                    {
                        ParentGraphicNumber = 0;
                    }
                    else
                    {
                        ParentGraphicNumber = value.GraphicNumber;
                        _parentGraphic.GraphicNumberChanged += _parentGraphic_GraphicNumberChanged;
                    }

                    // UpdateBounds also retakes the auto-drag snapshot, so the next drag measures
                    // from this new parent.
                    UpdateBounds();

                    OnParentGraphicChanged(new GenericEventArgs<NMGraphic>(value));
                }
            }
        }

        /// <summary>
        /// Keeps the saved number in step when the referenced graphic is renumbered, so a later
        /// save writes the current number.
        /// </summary>
        void _parentGraphic_GraphicNumberChanged(object sender, EventArgs e)
        {
            ParentGraphicNumber = ParentGraphic.GraphicNumber;
        }

        protected virtual void OnParentGraphicChanged(GenericEventArgs<NMGraphic> e)
        {
            if (ParentGraphicChanged != null)
                ParentGraphicChanged(this, e);
        }
        public event EventHandler<GenericEventArgs<NMGraphic>> ParentGraphicChanged;

        /// <summary>
        /// Mirrors ParentGraphic: lazy lookup, undo entry, event resubscription, bounds refresh and
        /// change notification.
        /// </summary>
        public override NMGraphic ChildGraphic
        {
            get
            {
                if (_childGraphic == null &&
                    _childGraphicNumber != 0 &&
                    Branch != null &&
                    Branch.Map != null)
                {
                    ChildGraphic = Branch.Map.FindGraphic(ChildGraphicNumber);
                }

                return _childGraphic;
            }
            set
            {
                if (Object.Equals(_childGraphic, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ChildGraphic")))
                {
                    IsDirty = true;
                    NMGraphic oldValue = _childGraphic;

                    UndoManager.Add(this, new SimpleAction(() => ChildGraphic = oldValue));

                    if (_childGraphic != null)
                    {
                        _childGraphic.GraphicNumberChanged -= _childGraphic_GraphicNumberChanged;
                    }

                    _childGraphic = value;

                    if (value == null)
                    {
                        // Writes the field directly, with the same effect as going through
                        // ChildGraphicNumber.
                        _childGraphicNumber = 0;
                    }
                    else
                    {
                        ChildGraphicNumber = value.GraphicNumber;
                        _childGraphic.GraphicNumberChanged += _childGraphic_GraphicNumberChanged;
                    }

                    UpdateBounds();

                    OnChildGraphicChanged(new GenericEventArgs<NMGraphic>(value));
                }
            }
        }

        void _childGraphic_GraphicNumberChanged(object sender, EventArgs e)
        {
            ChildGraphicNumber = ChildGraphic.GraphicNumber;
        }

        #endregion Parent and Child Graphics

        #region Drag handling

        /// <summary>
        /// Lazily builds the snapshot from the current layout the first time it is needed.
        /// </summary>
        AutoDragInfo DragInfo
        {
            get
            {
                if (_dragInfo == null)
                    _dragInfo = new AutoDragInfo(this);

                return _dragInfo;
            }
            set { _dragInfo = value; }
        }

        /// <summary>
        /// Every bounds refresh retakes the snapshot, so the next auto-drag compares against the
        /// layout as it stands now.
        /// </summary>
        internal override void UpdateBounds()
        {
            base.UpdateBounds();

            DragInfo.Update(this);
        }

        internal override void AutoDragChild()
        {
            // While the parent's own connection is auto-dragging, that pass already reaches this
            // connection through its loop over children, so this call returns instead of moving
            // the child a second time.
            if (ParentGraphic != null &&
                ParentGraphic.Branch != null &&
                ParentGraphic.Branch.ConnectionGraphic.IsAutoDragging)
            {
                return;
            }

            // IsSwappingSide reports whether the parent crossed to the other side of the root
            // since the last snapshot.
            AutoDragChild(DragInfo.IsSwappingSide(this));
        }

        internal void AutoDragChild(bool swapSide)
        {
            // The Begin calls are paired with the End calls in finally so they stay balanced even
            // if the drag throws.
            BeginUpdate();
            BeginAutoDrag();

            try
            {
                SizeF dragAmount = DragInfo.AutoDrag(this, swapSide);
                
                if (!dragAmount.IsEmpty)
                {
                    // Recursion only happens when this child actually moved. The same swapSide is
                    // passed down so the whole subtree is mirrored together, and every child's
                    // ConnectionGraphic must be an NMChildConnection or the cast throws.
                    foreach (NMMapBranch child in Branch.Children)
                    {
                        ((NMChildConnection)child.ConnectionGraphic).AutoDragChild(swapSide);
                    }

                    UpdateBounds();

                    // The branch boundary is invalidated only after a side swap.
                    if (swapSide && Branch != null)
                        Branch.InvalidateBoundary(false);
                }
            }
            finally
            {
                EndAutoDrag();
                EndUpdate();
            }
        }

        #endregion Drag handling

        #region Connection points

        public RectSide GetParentSide()
        {
            return GetParentSide(false);
        }

        /// <summary>
        /// With no parent the line leaves the parent's Right side. Natural picks Right when the
        /// parent branch is right of the root, and Left otherwise or when it has no branch.
        /// HorizontalSpread faces the side the child lies on, and swapSide flips it: a child left
        /// of its parent gives Left, or Right while swapping. Any other value falls through to
        /// Bottom unless the child is above its parent.
        /// </summary>
        public RectSide GetParentSide(Boolean swapSide)
        {
            if (ParentGraphic == null)
                return RectSide.Right;

            switch (SideToParent)
            {
                case ConnectionSide.NoOverride:
                case ConnectionSide.Natural:
                    return ParentGraphic.Branch != null && !ParentGraphic.Branch.IsLeftOfRoot ? RectSide.Right : RectSide.Left;
                case ConnectionSide.HorizontalSpread:
                    bool mayPlaceLeft = ChildGraphic == null || ChildGraphic.Branch == null || ChildGraphic.Branch.IsLeftOfParent;

                    if (swapSide)
                        mayPlaceLeft = !mayPlaceLeft;

                    return mayPlaceLeft ? RectSide.Left : RectSide.Right;

                case ConnectionSide.Left:
                    return RectSide.Left;
                case ConnectionSide.Right:
                    return RectSide.Right;
                case ConnectionSide.Top:
                    return RectSide.Top;
                case ConnectionSide.Bottom:
                    return RectSide.Bottom;
                case ConnectionSide.VerticalSpread:
                default:
                    return ChildGraphic != null && ChildGraphic.Branch != null && !ChildGraphic.Branch.IsAboveParent ? RectSide.Bottom : RectSide.Top;
            }
        }

        public PointF GetParentPoint()
        {
            return GetParentPoint(false);
        }

        public PointF GetParentPoint(Boolean swapSide)
        {
            // No parent yields PointF.Empty rather than throwing.
            if (ParentGraphic == null)
                return PointF.Empty;

            return ParentGraphic.GetConnectionPoint(GetParentSide(swapSide));
        }

        public override RectSide GetChildSide()
        {
            return GetChildSide(false);
        }

        /// <summary>
        /// Mirror of GetParentSide seen from the child: the chosen side faces the parent, so a
        /// parent right of the root gives the child's Left side, and a child left of its parent
        /// under HorizontalSpread gives its Right side.
        /// </summary>
        public RectSide GetChildSide(Boolean swapSide)
        {
            if (ChildGraphic == null)
                return RectSide.Left;

            switch (SideToChild)
            {
                case ConnectionSide.NoOverride:
                case ConnectionSide.Natural:
                    return ParentGraphic != null && ParentGraphic.Branch != null && !ParentGraphic.Branch.IsLeftOfRoot ? RectSide.Left : RectSide.Right;
                case ConnectionSide.HorizontalSpread:
                    bool mayPlaceLeft = ChildGraphic.Branch == null || ChildGraphic.Branch.IsLeftOfParent;

                    if (swapSide)
                        mayPlaceLeft = !mayPlaceLeft;

                    return mayPlaceLeft ? RectSide.Right : RectSide.Left;
                case ConnectionSide.Left:
                    return RectSide.Left;
                case ConnectionSide.Right:
                    return RectSide.Right;
                case ConnectionSide.Top:
                    return RectSide.Top;
                case ConnectionSide.Bottom:
                    return RectSide.Bottom;
                case ConnectionSide.VerticalSpread:
                default:
                    return ChildGraphic.Branch != null && !ChildGraphic.Branch.IsAboveParent ? RectSide.Top : RectSide.Bottom;
            }
        }

        public PointF GetChildPoint()
        {
            return GetChildPoint(false);
        }

        public PointF GetChildPoint(Boolean swapSide)
        {
            if (ChildGraphic == null)
                return PointF.Empty;

            return ChildGraphic.GetConnectionPoint(GetChildSide(swapSide));
        }

        public override GraphicsPath GetGraphicsPath()
        {
            GraphicsPath result = new GraphicsPath();
            // Both endpoints are computed without swapping sides, using the current layout.
            PointF child = GetChildPoint();
            PointF parent = GetParentPoint();

            switch (GetParentChildrenConnectionStyle())
            {
                case ChildrenConnectionStyle.NoLine:
                    break;
                case ChildrenConnectionStyle.Straight:
                    // Draws from the parent to the child point, then adds a one-unit stub past the
                    // child point, pointing right for branches right of the root and left
                    // otherwise; a child point at (100,50) on the right gives a stub to (101,50).
                    result.AddLine(GetParentPoint(), child);

                    if (Branch != null)
                    {
                        child.X += Branch.IsRightOfRoot ? 1 : -1;
                        result.AddLine(GetChildPoint(), child);
                    }
                    break;
                case ChildrenConnectionStyle.Elbow:
                    // The corner lies in the parent's column at the child's height, and the figure
                    // runs out to the child and back along the same two segments.
                    PointF middle = new PointF(parent.X, child.Y);

                    result.AddLine(parent, middle);
                    result.AddLine(middle, child);
                    result.AddLine(child, middle);
                    result.AddLine(middle, parent);

                    break;
                case ChildrenConnectionStyle.Arc:
                    break;
                case ChildrenConnectionStyle.RoundedElbow:
                    break;
                case ChildrenConnectionStyle.ShearedElbow:
                    break;
                case ChildrenConnectionStyle.Angle:
                    break;
                case ChildrenConnectionStyle.Curve:
                default:
                    {
                        PointF p1, p2, p3, p4, p5;

                        GetPoints(out p1, out p2, out p3, out p4, out p5);

                        // Two cubic curves meet at the midpoint; each repeats its control point,
                        // so it leaves the connection point along that side's outward direction.
                        result.AddBezier(p1, p2, p2, p3);
                        result.AddBezier(p3, p4, p4, p5);
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Control points sit 12 units outward from each connection point along its side, and the
        /// middle is the centre of the box around both points. Example: child point (100,40) on its
        /// Left side gives ctrl1 (88,40); parent point (20,10) on its Right side gives ctrl2
        /// (32,10); pMiddle is (60,25). An unlisted child side is treated as Left and an unlisted
        /// parent side as Right.
        /// </summary>
        void GetPoints(out PointF pChild, out PointF ctrl1, out PointF pMiddle, out PointF ctrl2, out PointF pParent)
        {
            ctrl1 = PointF.Empty;
            ctrl2 = PointF.Empty;
            pChild = GetChildPoint();
            pParent = GetParentPoint();

            pMiddle = Geometry.Middle(Geometry.GetBounds(new[] { pChild, pParent }));

            RectSide childSide = GetChildSide();

            switch (childSide)
            {
                case RectSide.Top:
                    ctrl1.X = pChild.X;
                    ctrl1.Y = pChild.Y - 12;
                    break;
                case RectSide.Bottom:
                    ctrl1.X = pChild.X;
                    ctrl1.Y = pChild.Y + 12;
                    break;
                case RectSide.Left:
                default:
                    ctrl1.X = pChild.X - 12;
                    ctrl1.Y = pChild.Y;
                    break;
                case RectSide.Right:
                    ctrl1.X = pChild.X + 12;
                    ctrl1.Y = pChild.Y;
                    break;
            }

            switch (GetParentSide())
            {
                case RectSide.Top:
                    ctrl2.X = pParent.X;
                    ctrl2.Y = pParent.Y - 12;
                    break;
                case RectSide.Bottom:
                    ctrl2.X = pParent.X;
                    ctrl2.Y = pParent.Y + 12;
                    break;
                case RectSide.Left:
                    ctrl2.X = pParent.X - 12;
                    ctrl2.Y = pParent.Y;
                    break;
                case RectSide.Right:
                default:
                    ctrl2.X = pParent.X + 12;
                    ctrl2.Y = pParent.Y;
                    break;
            }
        }

        #endregion Connection points

        #region Load and Save

        /// <summary>
        /// Loading stores only the numbers, through the private setters, so no undo entries or
        /// events occur; the references are resolved on the next ParentGraphic or ChildGraphic
        /// read.
        /// </summary>
        public override void ReadXml(XPathNavigator navigator)
        {
            base.ReadXml(navigator);

            //Parent
            XPathNavigator subNav = navigator.SelectSingleNode("NMGraphic/parentGraphicNumber");

            if (subNav != null)
            {
                ParentGraphicNumber = subNav.ValueAsInt;
            }

            //Child
            subNav = navigator.SelectSingleNode("NMGraphic/childGraphicNumber");

            if (subNav != null)
            {
                ChildGraphicNumber = subNav.ValueAsInt;
            }
        }

        public override void WriteAdditionalXmlData(XmlWriter writer)
        {
            base.WriteAdditionalXmlData(writer);

            // Numbers are written as text next to the base graphic data, and ReadXml reads them
            // back with ValueAsInt.
            NMXmlHelper.WriteString(writer, "parentGraphicNumber", ParentGraphicNumber.ToString());

            NMXmlHelper.WriteString(writer, "childGraphicNumber", ChildGraphicNumber.ToString());
        }

        #endregion Load and Save

        #region Private classes

        /// <summary>
        /// Snapshot of the parent and child at the last bounds refresh: their connection points,
        /// the offset between those points, the child's bounds and the parent's side of the root.
        /// </summary>
        [Serializable]
        private class AutoDragInfo
        {
            private NMGraphic Parent;
            private NMGraphic Child;
            private PointF ParentPoint;
            private PointF ChildPoint;
            private SizeF Distance;
            private bool IsParentLeftOfRoot;
            private RectangleF ChildBounds;
            private bool IsValid;

            public AutoDragInfo(NMChildConnection con)
            {
                Update(con);
            }

            public AutoDragInfo(NMChildConnection con, bool swapSide)
            {
                Update(con, swapSide);
            }

            public void Update(NMChildConnection con)
            {
                Update(con, false);
            }

            public void Update(NMChildConnection con, bool swapSide)
            {
                Parent = con.ParentGraphic;
                Child = con.ChildGraphic;

                // A snapshot is valid only when both graphics exist, both have branches and the
                // parent's branch belongs to a map; when it isn't, the remaining fields keep their
                // old values and are not read.
                IsValid = Parent != null && Child != null && Parent.Branch != null && Child.Branch != null && Parent.Branch.Map != null;

                if (!IsValid)
                    return;

                ParentPoint = con.GetParentPoint(swapSide);
                ChildPoint = con.GetChildPoint(swapSide);

                IsParentLeftOfRoot = Parent.Branch != null && Parent.Branch.IsLeftOfRoot;

                // The offset from parent point to child point; parent (100,50) and child (140,70)
                // give (40,20).
                Distance = new SizeF(ChildPoint.X - ParentPoint.X, ChildPoint.Y - ParentPoint.Y);

                ChildBounds = Child.Bounds;
            }

            /// <summary>
            /// Moves the child so its connection point keeps the recorded offset from the parent's
            /// new point. With offset (40,20) and the parent point now at (110,50), the child point
            /// becomes (150,70); when swapping sides the horizontal offset is mirrored, giving
            /// (70,70). The target is then converted to a bounds location and the returned amount
            /// is the move applied.
            /// </summary>
            public SizeF AutoDrag(NMChildConnection con, bool swappingSide)
            {
                try
                {
                    if (!IsValid)
                        return SizeF.Empty;

                    AutoDragInfo updated = new AutoDragInfo(con, swappingSide);

                    //Did something else reposition one of the graphics? We don't want to interfere if true
                    //Also ensured that ParentGraphic and ChildGraphic didn't change
                    if (updated.Parent != Parent ||
                        updated.Child != Child ||
                        !updated.IsValid)
                    {
                        return SizeF.Empty;
                    }

                    //Bounds changed, so everything is off
                    if (ChildBounds != updated.ChildBounds)
                        return SizeF.Empty;

                    if (swappingSide)
                    {
                        Distance.Width = -Distance.Width;
                    }

                    PointF newChildPoint = updated.ParentPoint + Distance;

                    PointF newLocation = newChildPoint + Geometry.Deplacement(updated.ChildPoint, updated.ChildBounds.Location);

                    SizeF dragAmount = Geometry.Deplacement(Child.Location, newLocation);

                    Child.Location = newLocation;

                    return dragAmount;
                }
                finally
                {
                    // The snapshot is always retaken, even after an early return, so later drags
                    // start from the current layout.
                    Update(con);
                }
            }

            /// <summary>
            /// True only when both snapshots are valid, refer to the same graphics, and the
            /// parent's left-of-root flag has flipped since the last snapshot.
            /// </summary>
            public bool IsSwappingSide(NMChildConnection con)
            {
                if (!IsValid)
                    return false;

                AutoDragInfo updated = new AutoDragInfo(con);

                if (!updated.IsValid)
                    return false;
                
                //Did something else reposition one of the graphics? We don't want to interfere if true
                //Also ensured that ParentGraphic and ChildGraphic didn't change
                if (updated.Parent != Parent || updated.Child != Child)
                {
                    return false;
                }

                return IsParentLeftOfRoot != updated.IsParentLeftOfRoot;
            }
        }

        #endregion Private Classes
    }
}
