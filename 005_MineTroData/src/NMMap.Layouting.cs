/*
 * Keeps the map's canvas sized and placed around its graphics, chooses the layout engine, computes
 * default colours and applies theme styles to branches and graphics. Bounds, branch and link-line
 * changes funnel into UpdateCanvas, while the Begin/EndUpdatingMapCanvas counter defers that work
 * until the outermost End, which then calls UpdateCanvas once. UpdateCanvas either wraps the union
 * of drawing bounds in a fixed margin or, in page view, rounds the scaled bounds up to whole
 * pages; both paths shift the root's main graphic, set CanvasSize inside an undo group and raise
 * MapCanvasTranslated. Begin and End calls for link-line and canvas batches are recorded in the
 * undo manager as their inverse calls, so undo and redo leave those counters balanced.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Drawing;

using MineTro.Utils;
using MineTro.Utils.Drawing;
using MineTro.Utils.Collections.Generic;

using MineTro.Data.Graphics;
using MineTro.Data.Styles;
using MineTro.Data.Utils;

namespace MineTro.Data
{
    public partial class NMMap
    {

        /// <summary>
        /// Null means this map has no engine of its own; the getter then falls back to the
        /// document's engine and, without a document, to the preferences.
        /// </summary>
        NMLayoutEngine _layoutEngine;
        /// <summary>
        /// Returns the first engine found in the order map, document, preferences, so setting the
        /// field back to null makes the map follow its document again.
        /// </summary>
        public NMLayoutEngine LayoutEngine
        {
            get
            {
                if (_layoutEngine != null)
                    return _layoutEngine;
                else if (Document != null)
                    return Document.LayoutEngine;
                else
                    return NMPreferences.Instance.LayoutEngine;
            }
            set
            {
                // Reference comparison: assigning the same instance is a no-op, with no undo
                // group, relayout or event.
                if (ReferenceEquals(_layoutEngine, value))
                    return;

                // The relayout and the change event share one undo group, so a single undo
                // restores both the engine and every position the relayout moved.
                using (UndoManager.BeginGroup(this, MsgStr.Layouting))
                {
                    NMLayoutEngine oldValue = _layoutEngine;
                    _layoutEngine = value;

                    // Runs after the field is stored, so Layout already sees the new engine (or
                    // the fallback when value is null) through the getter.
                    Layout();

                    OnLayoutEngineChanged(new GenericRoutedOldNewValueEventArgs<NMLayoutEngine>(oldValue, value));
                }
            }
        }

        protected virtual void OnLayoutEngineChanged(GenericRoutedOldNewValueEventArgs<NMLayoutEngine> e)
        {
            RaiseEvent(LayoutEngineChangedEvent, e);
        }

        /// <summary>
        /// Registered once per type; the add and remove accessors below store handlers under this
        /// key, and OnLayoutEngineChanged raises them through RaiseEvent with both the old and the
        /// new engine.
        /// </summary>
        public static readonly NMEventKey LayoutEngineChangedEvent
            = RegisterEvent(
                "LayoutEngineChangedEvent"
                , typeof(NMMap)
                , typeof(EventHandler<GenericRoutedOldNewValueEventArgs<NMLayoutEngine>>)
                );

        public event EventHandler<GenericRoutedOldNewValueEventArgs<NMLayoutEngine>> LayoutEngineChanged
        {
            add
            {
                AddHandler(LayoutEngineChangedEvent, value);
            }
            remove
            {
                RemoveHandler(LayoutEngineChangedEvent, value);
            }
        }

        /// <summary>
        /// go through map, and uses the current algorithm to try to position all objects so they don't overlay any other, and they 
        /// are nicely spaced apart.
        /// </summary>
        public void Layout()
        {
            // Grouping makes every move the root's layout makes undo as one step; the whole tree
            // is laid out starting from Root.
            using (UndoManager.BeginGroup(this, MsgStr.Layouting))
            {
                Root.Layout();
            }
        }

        /// <summary>
        /// Called when the map layout mode has been set
        /// If it is FREE, we should not modify any coordinates, and simply keep the layout as it was
        /// If it is CONTROLLED, we should auto-position all branches, but relative to their preseeded coordinates
        /// </summary>
        protected override void OnLayoutAssistanceModeChanged()
        {
            // Skipped during loading so that reading the mode from a file does not reposition
            // branches that already carry saved coordinates.
            if (IsLoading)
                return;

            if (this.Root == null)
                return;

            // The engine decides how to respond to the new mode; the base notification is raised
            // only after it has done so.
            LayoutEngine.LayoutModeChanged(this);

            base.OnLayoutAssistanceModeChanged();
        }

        /// <summary>
        /// finds the graphic with number.
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public NMGraphic FindGraphic(int number)
        {
            // Linear scan over all graphics including hidden ones; the first graphic whose number
            // matches is returned, and null comes back when none match or the map has no root.
            foreach (NMGraphic loopGraphic in this.AllGraphics(false))
            {
                if (loopGraphic.GraphicNumber == number)
                    return loopGraphic;
            }
            return null;
        }


        public IEnumerable<NMGraphic> AllGraphics()
        {
            // The parameterless form lists only visible graphics.
            return AllGraphics(true);
        }

        public IEnumerable<NMGraphic> AllGraphics(bool onlyVisibleGraphics)
        {
            if (this.Root == null)
                return new NMGraphic[0];

            // Main graphics, link lines, boundaries, adornments and attached graphics of the whole
            // tree are listed; hidden ones are added only when onlyVisibleGraphics is false.
            GraphicEnumFlags gef = GraphicEnumFlags.IncludeSubbranch
                | GraphicEnumFlags.MainGraphics | GraphicEnumFlags.LinkLines | GraphicEnumFlags.Boundaries | GraphicEnumFlags.Adornments | GraphicEnumFlags.AttachedGraphics;
            if (!onlyVisibleGraphics)
                gef |= GraphicEnumFlags.IncludeHidden;
            return AllGraphics(gef);
        }

        public IEnumerable<NMGraphic> AllGraphics(GraphicEnumFlags grFlags)
        {
            if (this.Root == null)
                return new NMGraphic[0];

            // IncludeSubbranch is always added, so callers get the whole tree even if they leave
            // that flag out.
            return this.Root.AllGraphics(grFlags | GraphicEnumFlags.IncludeSubbranch);
        }


        /// <summary>
        /// In rainbow mode every graphic below the root is coloured by the direction of its
        /// first-level ancestor from the root's centre; otherwise, and always for the root, the
        /// map's stroke or fill colour is used, falling back to the preferences.
        /// </summary>
        public Color DefaultColor(NMGraphic gr, bool stroke)
        {
            // Precondition: the graphic must belong to a branch of this map, otherwise an
            // ArgumentException is thrown.
            if (gr.Branch.Map != this)
                throw new ArgumentException("Graphic is not on this map");

            NMMapBranch parentBranch = gr.Branch;

            if (parentBranch != Root && GraphicColoringMode == GraphicColoringMode.Rainbow)
            {
                //get level one parent
                while (parentBranch.Parent != Root)
                    parentBranch = parentBranch.Parent;

                //now determine the point measured counterclockwise from which it lies around the map center

                PointF centerPoint = Root.MainGraphic.Bounds.Middle();
                // The walk up stops at the child of Root, so all descendants of one first-level
                // branch share its hue; both points are the middles of the main graphics' bounds.
                PointF branchPoint = parentBranch.MainGraphic.Bounds.Middle();

                // Offset from the map centre to the first-level branch; in screen coordinates a
                // positive Height means the branch lies below the centre.
                SizeF deplacement = new SizeF(branchPoint.X - centerPoint.X, branchPoint.Y - centerPoint.Y);

                // Atan2 is given (dx, dy), so the angle is measured from the downward axis, and
                // RainbowAngle is subtracted while the value is still in radians. With
                // RainbowAngle 0: a branch directly above gives Atan2(0, -d) = π, negated to -π,
                // then -180 + 180 = 0 degrees; directly right gives -π/2, that is 90 degrees;
                // directly below gives 180; directly left gives 270.
                float angle = -(float)Math.Atan2(deplacement.Width, deplacement.Height)- RainbowAngle;
                angle = (float)((angle) * (180 / Math.PI) + 180);
                // A large RainbowAngle can push the value below zero; adding 360 and then taking
                // the remainder keeps the hue from 0 up to but not including 360, so -30 becomes
                // 330 and 360 becomes 0.
                while (angle < 0)
                    angle += 360;
                angle %= 360;
                // Hue comes from the angle, saturation is RainbowSaturation scaled by 100 (0.5
                // gives 50) and value is fixed at 100.
                HsvaColor hsv = new HsvaColor(angle, RainbowSaturation * 100.0f, 100.0f);

                return hsv.ToColor();
            }
            else
            {
                if (stroke)
                {
                    // Color.Empty marks an unset map colour, in which case the preference colour
                    // is used; the fill case below follows the same rule.
                    if (DefaultStrokeColor != Color.Empty)
                        return DefaultStrokeColor;
                    else
                        return NMPreferences.Instance.LineColor;
                }
                else
                {
                    if (DefaultFillColor != Color.Empty)
                        return DefaultFillColor;
                    else
                    return NMPreferences.Instance.FillColor;
                }
            }
        }

        /// <summary>
        /// create a linkline from start to end.
		/// 
		/// Expecially when loading linklines, this method shouldn't be
		/// used, because it's a layout aid-- it alters layout information.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public NMLinkLine CreateLinkLine(NMGraphic from, NMGraphic to)
        {
            // A missing end yields null instead of an exception, so callers must check the result.
            if (from == null || to == null)
                return null;

            NMLinkLine ll = new NMLinkLine();
            ll.StartGraphic = from;
            // Both ends are set before styling because the theme style is picked from the level of
            // ll.Branch, which is read right after.
            ll.EndGraphic = to;
            
            //uses branch level to determine connectiongraphics
            this.ResetToThemeStyle(ll, ll.Branch.Level);

            // Adding goes through the collection's ItemAdding check, which rejects a line without
            // a start or end, and ItemAdded then repaints the new line's area.
            LinkLines.Add(ll);
            return ll;
        }

        /// <summary>
        /// Called when a graphic's bounds change; a null graphic, a graphic without a branch and
        /// unchanged bounds are all ignored.
        /// </summary>
        internal void Graphic_BoundsChanged(NMGraphic graphic, RectangleF oldBounds)
        {
            if (graphic == null)
                return;
            if (graphic.Branch == null)
                return;

            if (graphic.Bounds == oldBounds)
                return;

            // Inside a canvas-update batch this returns at once, and the outermost
            // EndUpdatingMapCanvas recomputes the canvas instead.
            UpdateCanvas();

            // When the root's main graphic moves while a background image is set, the whole canvas
            // is repainted rather than just the graphic's area.
            if (graphic.Branch.MainGraphic == graphic && graphic.Branch.IsRoot && this.BackgroundSettings.Image != null)
            {
                OnInvalidateArea(new RectangleF(new PointF(0, 0), this.CanvasSize));
            }
        }

        internal void MainText_Changed(NMMapBranch branch)
        {
            // With no explicit MapName the user-visible name comes from the root text (see
            // GetUserName), so editing the root text is reported as a name change.
            if (branch == this.Root && string.IsNullOrEmpty(this.MapName))
                OnMapNameChanged(EventArgs.Empty);
        }

        /// <summary>
        /// called when new children have been added
        /// </summary>
        /// <param name="branch"></param>
        internal void Branch_Added(NMMapBranch branch)
        {
            // The batch defers the canvas recomputation until the end, so adding a subtree costs
            // one canvas update; Graphic_Added has an empty body, so that update is the net
            // effect.
            BeginUpdatingMapCanvas();
            try
            {
                // AllBranches(false) also reaches hidden branches, and each branch is asked for
                // its own graphics through AllGraphics(false, false, false).
                foreach (NMMapBranch subbranch in branch.AllBranches(false))
                {
                    foreach (NMGraphic loopGraphic in subbranch.AllGraphics(false, false, false))
                        Graphic_Added(loopGraphic);
                }
            }
            finally
            {
                EndUpdatingMapCanvas();
            }
        }

        /// <summary>
        /// called when a child has been removed from a parent
        /// </summary>
        /// <param name="branch"></param>
        internal void Branch_Removed(NMMapBranch branch)
        {
            // Mirrors Branch_Added: every graphic of the removed subtree goes through
            // Graphic_Removed inside one batch, so link lines touching any of them are dropped and
            // the canvas is recomputed once at the end.
            BeginUpdatingMapCanvas();
            try
            {
                foreach (NMMapBranch subbranch in branch.AllBranches(false))
                {
                    foreach (NMGraphic loopGraphic in subbranch.AllGraphics(false, false, false))
                        Graphic_Removed(loopGraphic);
                }
            }
            finally
            {
                EndUpdatingMapCanvas();
            }
        }

        internal void Graphic_Added(NMGraphic graphic)
        {
        }

        internal void Graphic_Removed(NMGraphic graphic)
        {
            BeginUpdatingMapCanvas();
            try
            {
                // While a link-line batch is open (IsUpdatingLinkLines), lines attached to the
                // removed graphic are left in place.
                if (!IsUpdatingLinkLines)
                    UpdateLinkLinesWithRemoved(graphic);
            }
            finally
            {
                EndUpdatingMapCanvas();
            }

            // Raised after the batch has closed, so handlers run after any canvas update the
            // outermost End triggered.
            if (GraphicRemoved != null)
                GraphicRemoved(this, new GenericEventArgs<NMGraphic>(graphic));
        }

        public event EventHandler<GenericEventArgs<NMGraphic>> GraphicRemoved;

        private void UpdateLinkLinesWithRemoved(NMGraphic graphic)
        {
            // Walks from the end so RemoveAt does not shift entries still to be visited; with 3
            // lines the indexes visited are 2, 1, 0.
            int i = LinkLines.Count;
            while (i-- > 0)
            {
                NMLinkLine linkLine = LinkLines[i];

                // Lines with a missing end are dropped as well, whichever graphic was removed.
                if (linkLine.StartGraphic == null || linkLine.EndGraphic == null)
                {
                    LinkLines.RemoveAt(i);
                }
                else if (linkLine.StartGraphic == graphic || linkLine.EndGraphic == graphic)
                {
                    // Each RemoveAt fires ItemRemoved, which calls Graphic_Removed again for the
                    // removed line itself.
                    LinkLines.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// A counter rather than a flag, so nested Begin/End pairs work: the state stays on until
        /// every Begin has been matched by an End.
        /// </summary>
        int _isUpdatingLinkLines;
        public bool IsUpdatingLinkLines
        {
            get
            {
                return _isUpdatingLinkLines > 0;
            }
        }

        public void BeginUpdatingLinkLines()
        {
            _isUpdatingLinkLines++;
            // Undo registers the opposite call, so undoing a Begin runs an End and the counter
            // returns to its earlier value.
            UndoManager.Add(this, MsgStr.Layouting, delegate { this.EndUpdatingLinkLines(); });
        }

        public void EndUpdatingLinkLines()
        {
            // An End without a matching Begin throws InvalidOperationException instead of letting
            // the counter go negative.
            if (!IsUpdatingLinkLines)
                throw new InvalidOperationException();
            _isUpdatingLinkLines--;
            UndoManager.Add(this, MsgStr.Layouting, delegate { this.BeginUpdatingLinkLines(); });
        }

        /// <summary>
        /// Nesting depth of canvas-update batches; while it is above zero, UpdateCanvas returns
        /// immediately.
        /// </summary>
        int _isUpdatingMapCanvas;
        public bool IsUpdatingMapCanvas
        {
            get
            {
                return _isUpdatingMapCanvas > 0;
            }
        }

        public void BeginUpdatingMapCanvas()
        {
            _isUpdatingMapCanvas++;
            UndoManager.Add(this, MsgStr.Layouting, delegate { this.EndUpdatingMapCanvas(); });
        }

        public void EndUpdatingMapCanvas()
        {
            if (!IsUpdatingMapCanvas)
                throw new InvalidOperationException();
            _isUpdatingMapCanvas--;
            UndoManager.Add(this, MsgStr.Layouting, delegate { this.BeginUpdatingMapCanvas(); });

            // During loading no canvas update is made even when the outermost batch closes.
            if (IsLoading)
                return;

            // Only the outermost End recomputes the canvas: Begin, Begin, End leaves the counter
            // at 1 with no update, and the following End brings it to 0 and calls UpdateCanvas.
            if (!IsUpdatingMapCanvas)
            {
                UpdateCanvas();
            }
        }

        /// <summary>
        /// Unlike the two counters above, this one makes no undo entries and has no check against
        /// an unmatched End.
        /// </summary>
        [NonCloned]
        int _updatingBoundaryCount;
        internal bool IsUpdatingBoundary
        {
            get
            {
                return _updatingBoundaryCount > 0;
            }
        }

        internal void BeginUpdateBoundary()
        {
            _updatingBoundaryCount++;
        }

        internal void EndUpdateBoundary()
        {
            _updatingBoundaryCount--;
        }

        public RectangleF GetDrawingBoundsForAllGraphics()
        {
            return GetDrawingBoundsForAllGraphics(true);
        }

        /// <summary>
        /// Repaints the union of all visible graphics' drawing bounds.
        /// </summary>
        internal void InvalidateAllVisibleGraphics()
        {
            OnInvalidateArea(GetDrawingBoundsForAllGraphics(true));
        }

        public RectangleF GetDrawingBoundsForAllGraphics(bool visible)
        {
            return GetDrawingBoundsForGraphics(AllGraphics(visible));
        }

        /// <summary>
        /// Unions the drawing bounds of the given graphics, skipping empty rectangles after the
        /// first; an empty sequence gives RectangleF.Empty.
        /// </summary>
        public static RectangleF GetDrawingBoundsForGraphics(IEnumerable<NMGraphic> graphics)
        {
            using (IEnumerator<NMGraphic> e = graphics.GetEnumerator())
            {
                if (!e.MoveNext())
                    return RectangleF.Empty;

                // The first rectangle is taken as it is, even if empty; an empty start is replaced
                // by the first non-empty rectangle that follows. For (0,0,10,10) then (20,5,10,10)
                // the result is (0,0,30,15).
                RectangleF bounds = e.Current.DrawingBounds();
                while (e.MoveNext())
                {
                    RectangleF b = e.Current.DrawingBounds();
                    if (!b.IsEmpty)
                    {
                        if (bounds.IsEmpty)
                            bounds = b;
                        else
                            bounds = RectangleF.Union(bounds, b);
                    }
                }
                return bounds;
            }
        }

        /// <summary>
        /// True when any edge of r sticks out past the matching edge of all; a rectangle lying
        /// exactly on an edge still counts as inside.
        /// </summary>
        static bool IsOutsideAllBounds(RectangleF all, RectangleF r)
        {
            if (r.Left < all.Left)
                return true;
            if (r.Right > all.Right)
                return true;
            if (r.Top < all.Top)
                return true;
            if (r.Bottom > all.Bottom)
                return true;
            return false;
        }


        public event EventHandler ViewSettingsChanged;

        /// <summary>
        /// Handlers are notified first, then the whole canvas from the origin to CanvasSize is
        /// invalidated.
        /// </summary>
        protected virtual void OnViewSettingsChanged()
        {
            if (ViewSettingsChanged != null)
                ViewSettingsChanged(this, EventArgs.Empty);

            //it's way too much work to compute what areas we want to invalidate, so just force redraw of whole map
            OnInvalidateArea(new RectangleF(new PointF(0, 0), CanvasSize));
        }

        /// <summary>
        /// Handles view-setting changes on the document: the resizes for suffix images and enclosed
        /// graphics run inside one batch, so the canvas is recomputed once when it closes.
        /// </summary>
        internal void DocumentViewSettingsChangedHandler(object sender, EventArgs e)
        {
            BeginUpdatingMapCanvas();
            try
            {
                this.OnViewSettingsChanged();
                this.ResizeAllBranchesForSuffixImages();
                this.ResizeAllBranchesForEnclosedGraphics();
                OnInvalidateArea(new RectangleF(PointF.Empty, CanvasSize));
            }
            finally
            {
                EndUpdatingMapCanvas();
            }
        }

        protected override void OnDisplayingOutlineNumbersChanged()
        {
            // The resize is skipped while loading or while the undo manager is undoing or redoing;
            // the base handler and the view-settings notification run in every case.
            if (!IsLoading && !IsUndoingOrRedoing)
                ResizeAllBranchesForEnclosedGraphics();
            base.OnDisplayingOutlineNumbersChanged();
            this.OnViewSettingsChanged();
        }

        internal void ResizeAllBranchesForEnclosedGraphics()
        {
            BeginUpdatingMapCanvas();
            try
            {
                // The branches are copied into a list first, so resizing branches cannot disturb
                // the enumeration in progress.
                foreach (NMMapBranch branch in new List<NMMapBranch>(this.AllBranches()))
                {
                    branch.ResizeForEnclosedGraphics();
                }
            }
            finally
            {
                EndUpdatingMapCanvas();
            }
        }

        /// <summary>
        /// Same as ResizeAllBranchesForEnclosedGraphics but for the width taken by suffix images,
        /// again inside one batch.
        /// </summary>
        private void ResizeAllBranchesForSuffixImages()
        {
            BeginUpdatingMapCanvas();
            try
            {
                foreach (NMMapBranch branch in new List<NMMapBranch>(this.AllBranches()))
                {
                    branch.ResizeForSuffixImages();
                }
            }
            finally
            {
                EndUpdatingMapCanvas();
            }
        }

        bool _pageViewMode = false;

        /// <summary>
        /// creates several pages items in the canvas size
        /// </summary>
        public virtual bool PageViewMode
        {
            get
            {
                return _pageViewMode;
            }
            set
            {
				if (Object.Equals(_pageViewMode, value))
					return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "PageViewMode")))
                {
                    IsDirty = true;
                    bool oldValue = _pageViewMode;
                    // Undo calls this setter with the old value, so undoing replays the canvas
                    // update and the event too; the canvas update runs after the field changes, so
                    // UpdateCanvas takes the page path as soon as page view is switched on.
                    UndoManager.Add(this, () => { PageViewMode = oldValue; });

                    //set
                    _pageViewMode = value;

                    //and update
                    UpdateCanvas();

                    //notify
                    OnPageViewModeChanged(new GenericEventArgs<bool>(value));

                }
            }
        }

        protected virtual void OnPageViewModeChanged(GenericEventArgs<bool> e)
        {
            if (PageViewModeChanged != null)
                PageViewModeChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> PageViewModeChanged;

        /// <summary>
        /// Canvas size in map units; undoable and saved with the map.
        /// </summary>
        SizeF _canvasSize = SizeF.Empty;

        /// <summary>
        ///  Gets or sets the canvas size.
        ///  invariant: as long as there is no undo information, the top left corner point of all graphic
        ///  bounds unions coincides with canvasSize.location
        /// </summary>
        public virtual SizeF CanvasSize
        {
            get
            {
                return _canvasSize;
            }
            set
            {
				// Object.Equals compares the boxed SizeF values, so assigning an equal size is a
				// no-op.
				if (Object.Equals(_canvasSize, value))
					return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "CanvasSize")))
                {
                    IsDirty = true;
                    SizeF oldValue = _canvasSize;
                    // After the event the union of old and new size is repainted, so both a
                    // shrinking and a growing edge get redrawn; old 100×300 and new 200×150
                    // invalidate 200×300 from the origin.
                    UndoManager.Add(this, () => { CanvasSize = oldValue; });

                    //set
                    _canvasSize = value;

                    //notify
                    OnCanvasSizeChanged(new GenericOldNewValueEventArgs<SizeF>(oldValue, value));

                    //really, we want to tell the views to redraw...
                    OnInvalidateArea(new RectangleF(0, 0,
                        value.Width > oldValue.Width ? value.Width : oldValue.Width,
                        value.Height > oldValue.Height ? value.Height : oldValue.Height));
                }
            }
        }

        protected virtual void OnCanvasSizeChanged(GenericOldNewValueEventArgs<SizeF> e)
        {
            if (CanvasSizeChanged != null)
                CanvasSizeChanged(this, e);
        }


        public event EventHandler<GenericOldNewValueEventArgs<SizeF>> CanvasSizeChanged;

        ///<summary>
        ///return the canvas size for Page View mode, in points
        ///</summary>
        public SizeF GetPageSize()
        {
            // The page size comes from this map's print setup dictionary.
            return this.PrintSetupDictionary.GetPageSize();
        }

        SizeF _minimumCanvasSize;
        public SizeF MinimumCanvasSize
        {
            get
            {
                return _minimumCanvasSize;
            }
            set
            {
                if (Object.Equals(_minimumCanvasSize, value))
                    return;

                // Not undoable and does not mark the map dirty; the canvas is recomputed straight
                // away so it never stays smaller than the minimum.
                _minimumCanvasSize = value;

                UpdateCanvas();
            }
        }

        /// <summary>
        /// Updates this map's canvas after a bounds change.
        /// If <code>this</code> is in pageView, ignores bounds rectangle, uses <code>GetPageSize()</code>.
        /// </summary>
        public void UpdateCanvas()
        {
            // Inside a batch the call is dropped; the outermost EndUpdatingMapCanvas calls it
            // again once the changes are done.
            if (IsUpdatingMapCanvas)
                return; //no handling required, the canvas is updated after all is said and done,
            //furthermore we are in the middle of changes, that will result in us being out of sync.

            if (this.Root == null || this.Root.IsLoading || (this.UndoManager != null && this.UndoManager.IsUndoingOrRedoing))
                return;

            // Page view sizes the canvas in whole pages with minimize set; the free-form path
            // follows.
            if (PageViewMode)
            {
                UpdateCanvas(GetPageSize(), true);

            }
            else
            {
                // 1500 units of margin in each direction, half placed before the graphics and half
                // after.
                SizeF gap = new SizeF(1500, 1500);

                // Only visible graphics count toward the canvas size.
                RectangleF bounds = GetDrawingBoundsForAllGraphics();
                SizeF canvasDeplacement = SizeF.Empty;
                SizeF newSize = new SizeF(bounds.Width, bounds.Height);

                // only getting bigger for now

                if (newSize.Width < MinimumCanvasSize.Width)
                {
                    // When the graphics are narrower than the minimum, the extra width is split
                    // evenly on both sides; bounds 1000 wide with a minimum of 3000 give a shift
                    // of 1000 and a width of 3000.
                    canvasDeplacement.Width = (MinimumCanvasSize.Width - newSize.Width) / 2;
                    newSize.Width = MinimumCanvasSize.Width;
                }
                if (newSize.Height < MinimumCanvasSize.Height)
                {
                    canvasDeplacement.Height = (MinimumCanvasSize.Height - newSize.Height) / 2;
                    newSize.Height = MinimumCanvasSize.Height;
                }
                // Translates the graphics so their top-left lands at half the margin. Bounds (200,
                // 100, 1000, 800) with no minimum give a shift of (-200 + 750, -100 + 750) = (550,
                // 650) and, below, a canvas of 2500 × 2300.
                canvasDeplacement += new SizeF(bounds.X * -1 + gap.Width / 2, bounds.Y * -1 + gap.Height / 2);

                newSize += gap;

                // Stops when the size already matches and no shift is needed; after one run the
                // bounds start at (750, 750), so an immediate second call gives a zero shift and
                // returns here.
                if (Geometry.IsAlmostEquals(newSize, CanvasSize, FLOATING_ERROR_MARGIN) && Geometry.IsAlmostEquals(canvasDeplacement, SizeF.Empty, FLOATING_ERROR_MARGIN))
                {
                    return;
                }

                using (UndoManagerGroup group2 = UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "CanvasSize")))
                {
                    // The counter is raised directly rather than through BeginUpdatingMapCanvas,
                    // so no undo entry is made and nothing is recomputed on exit; the bounds
                    // changes caused by moving the root then return early from UpdateCanvas
                    // instead of recursing.
                    _isUpdatingMapCanvas++;
                    try
                    {
                        // Saved because the CanvasSize setter sets IsDirty, which also clears
                        // IsDefault; restoring them keeps a canvas adjustment from marking an
                        // unchanged map as modified.
                        bool isDefault = IsDefault;
                        bool isDirty = IsDirty;

                        // The whole shift is applied to the root's main graphic location.
                        Root.MainGraphic.Location += canvasDeplacement;
                        CanvasSize = newSize;

                        //reset dirty flag on document if adjusting canvas shouldn't change it
                        if (isDefault)
                            IsDefault = true;
                        else if (!isDirty)
                            IsDirty = false;

                        // Views get the shift so they can follow the translation; an empty shift
                        // raises nothing.
                        OnMapCanvasTranslated(canvasDeplacement);
                    }
                    finally
                    {
                        _isUpdatingMapCanvas--;
                    }
                }
            }
        }

        /// <summary>
        /// Page-sized variant with the minimize choice passed through.
        /// </summary>
        void UpdateCanvas(bool minimize)
        {
            UpdateCanvas(GetPageSize(), minimize);
        }



        /// <summary>
        /// Page layout that always minimizes, used by FitToPages after it rescales.
        /// </summary>
        void UpdateCanvas(SizeF pageSize)
        {
            UpdateCanvas(pageSize, true);
        }
        /// <summary>
        /// Page view layout: the scaled bounds are rounded out to whole pages, the canvas becomes
        /// that page grid divided back by the zoom, and the map is shifted so it starts on the
        /// first page.
        /// </summary>
        void UpdateCanvas(SizeF pageSize, bool minimize)
        {
            if (IsUpdatingMapCanvas)
                return; //no handling required, the canvas is updated after all is said and done,
            //furthermore we are in the middle of changes, that will result in us being out of sync.

            if (this.Root == null || this.Root.IsLoading || (this.UndoManager != null && this.UndoManager.IsUndoingOrRedoing))
                return;

            // A zero or negative page size throws ArgumentOutOfRangeException.
            if (pageSize.Width <= 0 || pageSize.Height <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize");
            }

            // ScaleAmount is a percentage, so 50 gives a zoom of 0.5; a zero or negative scale is
            // treated as 1.
            float zoom = ScaleAmount / 100;
            if (zoom <= 0)
                zoom = 1;

            RectangleF bounds = GetDrawingBoundsForAllGraphics();
            RectangleF zoomedBounds = new RectangleF(
                zoom * bounds.X,
                zoom * bounds.Y,
                zoom * bounds.Width,
                zoom * bounds.Height);

            //numbers of pages for [L, right, top, bottom]
            int x0 = (int)Math.Floor(zoomedBounds.X / pageSize.Width);
            // Page indexes of the edges: floor for left and top, ceiling for right and bottom.
            // With 600 × 800 pages, zoom 1 and bounds (-100, 50, 1300, 700): x0 = floor(-0.17) =
            // -1, y0 = 0, x1 = ceil(2.0) = 2, y1 = ceil(0.94) = 1.
            int y0 = (int)Math.Floor(zoomedBounds.Y / pageSize.Height);
            int x1 = (int)Math.Ceiling(zoomedBounds.Right / pageSize.Width);
            int y1 = (int)Math.Ceiling(zoomedBounds.Bottom / pageSize.Height);

            // The | binds before ?:, so the shift is -x0 whenever minimize is set or x0 is
            // negative. In the example dx0 = 1 and dy0 = 0, giving x1 = 3 and y1 = 1; with
            // minimize set and x0 = 2, dx0 = -2 pulls the map back to the first page.
            int dx0 = minimize | (x0 < 0) ? -x0 : 0;
            int dy0 = minimize | (y0 < 0) ? -y0 : 0;
            x1 += dx0;
            y1 += dy0;
            // At least one page in each direction.
            if (x1 <= 0)
                x1 = 1;
            if (y1 <= 0)
                y1 = 1;
            bool onlyOnePage = false;

            if (minimize)
            {
                // When the scaled bounds fit on one page but straddle page edges (x1 + y1 is not
                // 2, so the grid is not already 1 × 1), the canvas is cut to one page and the map
                // is centred on it.
                if (zoomedBounds.Width <= pageSize.Width
                    && zoomedBounds.Height <= pageSize.Height
                    && x1 + y1 != 2
                    )
                {

                    x1 = 1;
                    y1 = 1;
                    onlyOnePage = true;
                }
            }


            //size of map (canvas) in unzoomed space
            SizeF canvasSize = new SizeF((x1 * pageSize.Width) / zoom,
                (y1 * pageSize.Height) / zoom);
            //size of deplacement in unzoomed space
            SizeF deplacement = new SizeF((dx0 * pageSize.Width) / zoom,
                (dy0 * pageSize.Height) / zoom);

            // Canvas and shift are turned back into unscaled units: 3 × 1 pages of 600 × 800 at
            // zoom 1 give an 1800 × 800 canvas and a shift of (600, 0). In the single-page case
            // the shift instead moves the middle of the scaled bounds onto the middle of the
            // canvas.
            if (onlyOnePage)
                deplacement = Geometry.Deplacement(zoomedBounds.Middle(), new RectangleF(new PointF(0, 0), canvasSize).Middle());

            // Same steady-state exit as the free-form path.
            if (Geometry.IsAlmostEquals(canvasSize, CanvasSize, FLOATING_ERROR_MARGIN) && Geometry.IsAlmostEquals(deplacement, SizeF.Empty, FLOATING_ERROR_MARGIN))
            {
                return;
            }

            using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "CanvasSize")))
            {
                // Raised directly for the same reason as in the free-form path: moving the root
                // must not start a nested canvas update.
                _isUpdatingMapCanvas++;
                try
                {
                    Root.MainGraphic.Location += deplacement;
                    CanvasSize = canvasSize;

                    OnMapCanvasTranslated(deplacement);
                }
                finally
                {
                    _isUpdatingMapCanvas--;
                }
            }
        }

        /// <summary>
        /// A zero shift is ignored; otherwise undo re-raises the event with the negated shift, so a
        /// shift of (550, 650) is answered on undo by (-550, -650).
        /// </summary>
        void OnMapCanvasTranslated(SizeF dp)
        {
            if (dp.IsEmpty)
                return;

            UndoManager.Add(this, () => { OnMapCanvasTranslated(new SizeF(-dp.Width, -dp.Height)); });
            if (MapCanvasTranslated != null)
                MapCanvasTranslated(this, new GenericEventArgs<SizeF>(dp));
        }
        public event EventHandler<GenericEventArgs<SizeF>> MapCanvasTranslated;



        ///<summary>
        /// deplaces and rescale the map to fit with the pages once it is printed
        ///</summary>
        ///<param name="nx">wanted number of pages horizontally</param>
        ///<param name="ny">wanted number of pages vertically</param>
        public void FitToPages(int nx, int ny)
        {
            // Uses the page size from the print setup.
            FitToPages(GetPageSize(), nx, ny);
        }
        ///<summary>
        /// deplaces and rescale the map to fit with the pages once it is printed
        ///</summary>
        ///<param name="page"></param>
        ///<param name="nx">wanted number of pages horizontally</param>
        ///<param name="ny">wanted number of pages vertically</param>
        public void FitToPages(SizeF page, int nx, int ny)
        {
            // Scales and moves the map so it fits within nx × ny pages, then sizes the canvas to
            // the pages actually used. Page sizes must be positive and both counts at least 1,
            // otherwise ArgumentOutOfRangeException is thrown.
            if (page.Width <= 0 || page.Height <= 0)
                throw new ArgumentOutOfRangeException("page");
            
            if (nx < 1)
                throw new ArgumentOutOfRangeException("nx", "(nx = " + nx + ") < 1");
            if (ny < 1)
                throw new ArgumentOutOfRangeException("ny", "(ny = " + ny + ") < 1");

            SizeF pages = new SizeF(nx * page.Width, ny * page.Height);

            RectangleF origBounds = GetDrawingBoundsForAllGraphics();

            //minimum margin between the map and the enclosing pages
            float gap = 5;

            // The scale that fits each direction, leaving a 5-unit margin. With 600 × 800 pages,
            // nx = 2, ny = 1 and bounds 2000 × 1000: ratioX = 1195 / 2000 = 0.5975 and ratioY =
            // 795 / 1000 = 0.795.
            float ratioX = (pages.Width - gap) / origBounds.Width;
            float ratioY = (pages.Height - gap) / origBounds.Height;

            // The smaller ratio keeps the aspect and fits both ways; here 0.5975, so the map
            // becomes 1195 × 597.5.
            float ratio = Math.Min(ratioX, ratioY);

            SizeF newBounds = new SizeF(origBounds.Width * ratio, origBounds.Height * ratio);

            // The scaled map may need fewer pages than asked for: 1195 wide fills 2 pages but
            // 597.5 high needs only 1, leaving 5 × 202.5 of unused grid space.
            int newNx = (int)Math.Ceiling(newBounds.Width / page.Width);
            int newNy = (int)Math.Ceiling(newBounds.Height / page.Height);

            SizeF newEnclosingPages = new SizeF(newNx * page.Width, newNy * page.Height);

            SizeF emptyBounds = new SizeF(
                newEnclosingPages.Width - newBounds.Width,
                newEnclosingPages.Height - newBounds.Height
                );

            //we want to place the map so that it is centered in the pages
            PointF postZoomPoint = new PointF(emptyBounds.Width / 2, emptyBounds.Height / 2);
            // Half the spare space goes on each side, giving (2.5, 101.25) after scaling; dividing
            // by the ratio gives about (4.18, 169.46) in unscaled units, which is where the
            // top-left of the bounds is moved to.
            PointF preZoomPoint = new PointF(
                postZoomPoint.X / ratio,
                postZoomPoint.Y / ratio);
            SizeF deplacement = Geometry.Deplacement(origBounds.Location, preZoomPoint);


            using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "CanvasSize")))
            {
                // The counter is raised directly so the ScaleAmount setter's UpdateCanvas returns
                // early; once it is lowered again, UpdateCanvas(page) sizes the canvas in one step
                // inside the same undo group.
                _isUpdatingMapCanvas++;
                try
                {
                    Root.MainGraphic.Location += deplacement;

                    // Stored as a percentage, so a ratio of 0.5975 becomes 59.75.
                    ScaleAmount = ratio * 100;
                }
                finally
                {
                    _isUpdatingMapCanvas--;
                }

                //now make sure Boundaries fit into canvas
                UpdateCanvas(page);
            }

        }

        ///<summary>
        /// returns the number of pages in the full print output in the printer default page size
        ///</summary>
        public void GetPageCount(out int Nx, out int Ny)
        {
            // Page count for the print setup's page size at the current scale.
            GetPageCount(GetPageSize(), out Nx, out Ny);
        }
        ///<summary>
        /// returns the number of pages in the full print output 
        ///</summary>
        public void GetPageCount(SizeF page, out int Nx, out int Ny)
        {
            GetPageCount(page, this.ScaleAmount, out Nx, out Ny);
        }
        ///<summary>
        /// returns the number of pages in the full print output at the passed scale
        ///</summary>
        public void GetPageCount(SizeF page, float scaleAmount, out int Nx, out int Ny)
        {
            // Unlike the page-view canvas, counting starts at the origin: Nx is ceil(right / page
            // width), so bounds ending at 1250 with 600-wide pages at scale 100 give Nx = 3.
            float zoom = scaleAmount / 100;

            RectangleF bounds = GetDrawingBoundsForAllGraphics();
            RectangleF zoomedBounds = new RectangleF(
                zoom * bounds.X,
                zoom * bounds.Y,
                zoom * bounds.Width,
                zoom * bounds.Height);

            //numbers of pages for [L, right, top, bottom]
            Nx = (int)Math.Ceiling(zoomedBounds.Right / page.Width);
            Ny = (int)Math.Ceiling(zoomedBounds.Bottom / page.Height);
            // At least one page each way, even when the bounds end at or before the origin.
            if (Nx <= 0)
                Nx = 1;
            if (Ny <= 0)
                Ny = 1;

            // A map small enough for one page counts as 1 × 1 even when it straddles a page edge,
            // matching the minimize case of UpdateCanvas.
            if (zoomedBounds.Width <= page.Width
                && zoomedBounds.Height <= page.Height)
            {
                Nx = 1;
                Ny = 1;
            }
        }


        /// <summary>
        /// Resource key of the theme, built from ThemeID; null when the map has no theme id.
        /// </summary>
        string ThemeResourceName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.ThemeID))
                {
                    return string.Format("Theme/{0}.NMTheme", this.ThemeID);
                }
                return null;
            }
        }

        /// <summary>
        /// Cached theme; the ThemeID setter clears it, so a changed id forces a reload.
        /// </summary>
        Styles.Theme _theme;
        public Styles.Theme Theme
        {
            get
            {
                // Loaded lazily from the resource provider on first access; when no data or empty
                // data comes back, the cache stays null and the next get tries again.
                if (_theme == null && !string.IsNullOrEmpty(ThemeID) && ResourceProvider.HasData(ThemeResourceName))
                {
                    byte[] data = ResourceProvider.LoadData(ThemeResourceName);
                    if (data != null && data.Length > 0)
                    {
                        using (MemoryStream stream = new MemoryStream(data))
                        {
                            _theme = Styles.Theme.Load(stream);
                        }
                    }
                }
                return _theme;
            }
            set
            {
                // Null clears ThemeID and leaves no theme; otherwise the theme is serialised as
                // XML and saved under the key for its own NMThemeID.
                _theme = value;
                if (value == null)
                {
                    this.ThemeID = null;
                    return;
                }

                using (MemoryStream stream = new MemoryStream())
                {
                    using (XmlWriter writer = XmlWriter.Create(stream))
                    {
                        _theme.WriteXml(writer);
                        // Flush pushes buffered XML into the stream before its bytes are taken.
                        // ThemeID is set before SaveData so the key is built from the new id; when
                        // the id changes, its setter clears _theme, and the next get reads back
                        // the bytes saved here.
                        writer.Flush();
                        this.ThemeID = _theme.NMThemeID;
                        this.ResourceProvider.SaveData(ThemeResourceName, stream.ToArray());
                    }
                }
            }
        }

        public void ResetToThemeStyle(NMMapBranch branch)
        {
            // Styles the branch and its subtree by their own levels.
            ResetToThemeStyle(branch, 0);
        }
        public void ResetToThemeStyle(NMMapBranch branch, int startLevel)
        {
            // Without a theme nothing is changed.
            if (Theme == null)
                return;

            int level = startLevel + branch.Level;

            foreach (var loopChildBranch in branch.AllBranches(false))
            {
                // Works out to startLevel + child.Level, so startLevel shifts which theme levels
                // are used. A child at level 3 under a branch at level 1 gets level 3 with
                // startLevel 0 and level 5 with startLevel 2.
                int childLevel = level + loopChildBranch.Level - branch.Level;
                var branchStyle = this.Theme.GetBranchStyle(childLevel);
                if (branchStyle != null)
                {
                    // The branch style is applied twice, once to the branch and once to its main
                    // graphic.
                    branchStyle.ApplyStyle(new object[] { loopChildBranch });
                    branchStyle.ApplyStyle(new object[] { loopChildBranch.MainGraphic });
                }

                var graphicStyle = Theme.GetGraphicStyle(childLevel);
                if (graphicStyle != null)
                {
                    // IncludeSubbranch is not passed, because each branch of the loop is styled
                    // with its own level.
                    graphicStyle.ApplyStyle(
                        loopChildBranch.AllGraphics(GraphicEnumFlags.IncludeHidden | GraphicEnumFlags.Boundaries | GraphicEnumFlags.AttachedGraphics)
                    );
                }
            }
        }

        /// <summary>
        /// Styles one graphic by a level chosen by the caller; CreateLinkLine passes the level of
        /// the line's branch.
        /// </summary>
        public void ResetToThemeStyle(NMGraphic graphic, int level)
        {
            if (Theme == null)
                return;

            Styles.Style s = this.Theme.GetGraphicStyle(level);
            if (s != null)
                s.ApplyStyle(new object[] { graphic });
        }
    }
}
