namespace MineTro.GUI
{
    #region UsingStatements

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Printing;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using Data;
    using Data.Graphics;
    using PowerGui;
    using PowerGui.Controls;
    using Properties;
    using Utils;
    using Utils.Collections.Generic;

    #endregion

    /// <summary>
    /// NovaView presents the mind map and responds to editing actions.
    /// </summary>
    public partial class NovaView : ScrollView, IEditTarget
    {
        #region Events handling

        private void SetupToolTips(MouseEventArgs e)
        {
            if (Map == null) return;

            PointF point = ToClient(e.Location);
            if (point == this.clientMouseLast) return;		// no real movement
            clientMouseLast = point;

            var graphic = Map.GraphicUnderPoint(point, this.MapUI.SelectedGraphics);

            if (graphic == null || graphic.Branch == null)
            {
                linkTip.Hide(this);
                return;
            }

            PointF toolTipLocation;
            string toolTipText = GetToolTipText(graphic.Branch, point, out toolTipLocation);

            if (string.IsNullOrEmpty(toolTipText) || toolTipLocation == PointF.Empty)
            {
                // Don't show toolip
                linkTip.Hide(this);
                return;
            }
            else
            {
                // Show toolip
                linkTip.Show(toolTipText, this, Point.Round(this.ToControlF(toolTipLocation)));
                return;
            }

        }

        private string GetToolTipText(NMMapBranch branch, PointF location, out PointF toolTipLocation)
        {
            toolTipLocation = PointF.Empty;

            for (int i = 0; i < branch.Hyperlinks.Count; i++)
            {
                RectangleF iboundsOfHyperlinks = branch.BoundsOfHyperlinkAtIndex(i);
                if (iboundsOfHyperlinks.Contains(location))
                {
                    toolTipLocation = new PointF(iboundsOfHyperlinks.Right, iboundsOfHyperlinks.Bottom);
                    return GetToolTipText(branch.Hyperlinks[i]);
                }
            }

            RectangleF boundsOfAllocatedRessourcesIndicator = branch.BoundsOfAllocatedResourcesIndicator();
            if (boundsOfAllocatedRessourcesIndicator.Contains(location))
            {
                toolTipLocation = new PointF(boundsOfAllocatedRessourcesIndicator.Right, boundsOfAllocatedRessourcesIndicator.Bottom);
                return GetToolTipTextForAllocatedResources(branch);
            }

            return null;
        }

        private static string GetToolTipTextForAllocatedResources(NMMapBranch branch)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < branch.AllocatedResources.Length; i++)
            {
                sb.AppendLine(branch.AllocatedResources[i].ResourceName);
            }

            return sb.ToString();
        }

        private static string GetToolTipText(NMHyperlink link)
        {
            string s;
            var sb = new StringBuilder();
            switch (link.LinkType)
            {
                case NMHyperlinkLinkType.File:
                    sb.Append(MsgStr.LinkTextFile);
                    sb.Append(":\n");
                    sb.Append(link.LinkUrl);
                    break;
                case NMHyperlinkLinkType.Url:
                    sb.Append(MsgStr.LinkTextUrl);
                    sb.Append(":\n");
                    sb.Append(link.LinkUrl);
                    break;
                case NMHyperlinkLinkType.MineTroDocumentUrl:
                    sb.Append(MsgStr.LinkTextNMUrl);
                    sb.Append(":\n");
                    sb.Append(link.LinkUrl);
                    s = link.LinkArg ?? "";
                    if (!string.IsNullOrEmpty(s))
                    {
                        sb.AppendFormat(" -> {0}", s);
                    }
                    break;
                case NMHyperlinkLinkType.MineTroDocumentFile:
                    sb.Append(MsgStr.LinkTextNMFile);
                    sb.Append(":\n");
                    sb.Append(link.LinkUrl);
                    s = link.LinkArg ?? "";
                    if (!string.IsNullOrEmpty(s))
                    {
                        sb.AppendFormat(" -> {0}", s);
                    }
                    break;
                case NMHyperlinkLinkType.EMail:
                    sb.Append(MsgStr.LinkTextEmail);
                    sb.Append(":\n");
                    sb.Append(link.LinkUrl);
                    break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Shows a resize cursor when the mouse pointer rests on a knob of a selected graphic.
        /// </summary>
        /// <param name="currentPoint">Mouse location in client coordinates</param>
        private void SetMovingCursor(PointF currentPoint)
        {
            if (Map == null)
            {
                this.Cursor = Cursors.Default;
                return;
            }

            if (Mode == ViewMode.Default)
            {
                NMGraphic graphic = Map.GraphicUnderPoint(currentPoint, this.MapUI.SelectedGraphics, true);
                if (graphic != null && this.MapUI.GraphicsSelection.IsSelected(graphic))
                {
                    switch (graphic.KnobAt(currentPoint))
                    {
                        case NMKnob.UpperLeft:
                        case NMKnob.LowerRight:
                            this.Cursor = Cursors.SizeNWSE;
                            return;
                        case NMKnob.UpperMiddle:
                        case NMKnob.LowerMiddle:
                            this.Cursor = Cursors.SizeNS;
                            return;
                        case NMKnob.UpperRight:
                        case NMKnob.LowerLeft:
                            this.Cursor = Cursors.SizeNESW;
                            return;
                        case NMKnob.MiddleLeft:
                        case NMKnob.MiddleRight:
                            this.Cursor = Cursors.SizeWE;
                            return;
                    }
                }
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// When the mouse pointer rests on a graphic with this animation a symbol for hide its children will be shown.
        /// Clicking on this symbol will switch between collapsed and expanded children.
        /// The animation is created on first use.
        /// </summary>
        private BranchHideSymbolAnimation BranchHideSymbolAnimation
        {
            get
            {
                if (_branchHideSymbolAnimation == null)
                {
                    _branchHideSymbolAnimation = new BranchHideSymbolAnimation();
                    Animations.Add(_branchHideSymbolAnimation);
                }
                return _branchHideSymbolAnimation;
            }
        }

        /// <summary>
        /// This handler is invoked when the mouse moves over this view.
        /// Things that must happen when the mouse moves are:
        /// 	o	Display hyperlink tool tips
        /// 	o	Change the mouse pointer shape
        /// 	o	Show and hide the "hide children" symbol
        /// </summary>
        /// <param name="e">The mouse mouve event</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Set moving cursor when when key up
            PointF currentPoint = ToClient(e.Location);
            if (e.Button == MouseButtons.None)
            {
                SetMovingCursor(currentPoint);
            }

            var graphic = Map != null ? Map.GraphicUnderPoint(currentPoint) : null;
            if (!Capture && graphic != null &&
                graphic.Branch != null && !graphic.Branch.IsRoot &&
                !graphic.Branch.ChildrenHidden && graphic.Branch.Children.Count > 0)
            {
                BranchHideSymbolAnimation.Branch = graphic.Branch;
            }
            else
            {
                BranchHideSymbolAnimation.Branch = null;
            }

            if (Capture == false)
            {
                this.SetupToolTips(e);
                return;
            }


            if (currentPoint == clientMouseLast)
                return;


            // if mouse has moved more than the system doubleclick rectangle epsilon,
            // and we're in the mouse action DragCanvas mode (using right mouse button), we drag the canvas
            if (e.Button == MouseButtons.Right && Mode != ViewMode.Drag)
            {
                SizeF d = Geometry.Deplacement(  e.Location, MouseDownPoint);
                if (Math.Abs(d.Height) > SystemInformation.DoubleClickSize.Height ||
                    Math.Abs(d.Width) > SystemInformation.DoubleClickSize.Width)
                {
                    SetMode(ViewMode.Drag, ViewModeLifetime.Once);
                }
            }


            // if there not eis any action to perform, return
            if (mouseDownAction == MouseDownAction.Nothing)
                return;


            // Perform action
            switch (mouseDownAction)
            {
                case MouseDownAction.DragLinkLine:
                    {
                        NMGraphic graphicUnderPointer = Map.GraphicUnderPoint(currentPoint, this.MapUI.SelectedGraphics, true);
                        NMGraphic link0 = GraphicToLinkToFrom(this.mouseDownGraphic);
                        NMGraphic link1 = GraphicToLinkToFrom(graphicUnderPointer);
                        this.Invalidate(this.MapUI.TempLinkLine);
                        this.MapUI.TempLinkLine= new TempLinkLine(NMLinkLine.GetLinePath(link0, link1, currentPoint), link0, link1);
                        this.Invalidate(this.MapUI.TempLinkLine);
                        Invalidate();
                        break;
                    }
                //
                // Perform rubber selection
                //
                case MouseDownAction.SelectRect:
                    {
                        if (this.mouseDownGraphic == null)
                        {
                            var pos = this.ToClient(e.Location);
                            var size = new SizeF(pos.X - this.clientMouseDown.X, pos.Y - this.clientMouseDown.Y);
                            this.SelectionRect= new RectangleF(clientMouseDown, size);
                        }
                        break;
                    }
                case MouseDownAction.ZoomArea:
                    {
                        var pos = this.ToClient(e.Location);
                        var size = new SizeF(pos.X - this.clientMouseDown.X, pos.Y - this.clientMouseDown.Y);
                        ZoomAreaRectangle = new RectangleF(clientMouseDown, size);
                        break;
                    }
                // Perform reparenting  or move map graphics
                case MouseDownAction.Reparenting:
                case MouseDownAction.ReparentingOnly:
                case MouseDownAction.ModifySelection:
                    {
                        // Check is the mouse has moved since mouse button down.
                        if (!isMoving)
                        {
                            // Test for movement
                            var dx = this.MouseDownPoint.X - e.X;
                            var dy = this.MouseDownPoint.Y - e.Y;
                            if (((dx * dx) + (dy * dy)) < 5)
                                break;

                            isMoving = true;
                        }

                        switch (this.mouseDownAction)
                        {
                            case MouseDownAction.Reparenting:
                            case MouseDownAction.ReparentingOnly:
                                this.MouseMoveSelection(currentPoint, false); break;
                            case MouseDownAction.ModifySelection:
                                if (this.mouseDownKnob == NMKnob.None) this.MouseMoveSelection(currentPoint, false);
                                else this.MouseMoveKnob(currentPoint, false);
                                break;
                        }

                        break;
                    }
                case MouseDownAction.RightEndGraphics:
                    //Do not track hyperlinks when changing right end graphics
                    break;
                case MouseDownAction.CollapseGlyph:
                    // No drag action should occur here
                    break;
                case MouseDownAction.InsertGraphics:
                    break;
                case MouseDownAction.DragEnclosedGraphics:
                    break;
            }

            this.clientMouseLast = currentPoint;
        }


        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            try
            {
                //
                // If this view is in one-time-drag mode revert to previous mode now.
                // Another mode could already have been set via the OnMouseMove method.
                //
                if (ModeLifeTime == ViewModeLifetime.Once)
                {
                    this.Mode = _previousMode;
                    ModeLifeTime = ViewModeLifetime.Infinite;
                }

                // if no action to perform, return.
                if (mouseDownAction == MouseDownAction.Nothing) return;

                // mouse up is done, let's end it!

                #region Performs final work for mouse events

                PointF point = ToClient(e.Location);
                switch (mouseDownAction)
                {
                    #region DragLinkLine

                    case MouseDownAction.DragLinkLine:
                        {
                            this.Invalidate(this.MapUI.TempLinkLine);
                            NMGraphic graphic = Map.GraphicUnderPoint(point, this.MapUI.SelectedGraphics, true);
                            NMGraphic graphicLinkFrom = GraphicToLinkToFrom(this.mouseDownGraphic);
                            NMGraphic graphicLinkTo= GraphicToLinkToFrom(graphic);
                            var link = Map.CreateLinkLine(graphicLinkFrom, graphicLinkTo);
                            if (link != null)
                            {
                                this.MapUI.GraphicsSelection.SelectExclusive(new[] { link });
                            }
                            break;
                        }

                    #endregion

                    #region AddChild/AddSibling

                    //Adds a child 
                    case MouseDownAction.AddChild:
                        {
                            NMGraphic hitTestGraphic = Map.GraphicUnderPoint(point, this.MapUI.SelectedGraphics, true);
                            if (hitTestGraphic != null && hitTestGraphic.Branch != null)
                            {
                                StopEditing();
                                NMMapBranch newBranch = hitTestGraphic.Branch.AddChildOfType(Map.Document.GraphicClassIdentifier);
                                Select(newBranch);
                                StartEditing();
                            }
                            break;
                        }
                    //Adds a sibling
                    case MouseDownAction.AddSibling:
                        {
                            NMGraphic hitTestGraphic = Map.GraphicUnderPoint(point, this.MapUI.SelectedGraphics, true);
                            if (hitTestGraphic != null && hitTestGraphic.Branch != null)
                            {
                                StopEditing();
                                NMMapBranch newBranch = hitTestGraphic.Branch.CreateSibling(this.Map.Document.GraphicClassIdentifier);
                                Select(newBranch);
                                StartEditing();
                            }
                            break;
                        }
                    case MouseDownAction.AddBranchAtPoint:
                        NMMapBranch parent;
                        if (this.MapUI.SelectedBranches.Length > 0)
                        {
                            //Add branch at the end of the selection.
                            parent = this.MapUI.SelectedBranches[this.MapUI.SelectedBranches.Length - 1];
                        }
                        else
                        {
                            parent = this.Map.Root;
                        }
                        parent.CreateChild(point);
                        break;
                    #endregion

                    #region Reparenting

                    case MouseDownAction.Reparenting:
                    case MouseDownAction.ReparentingOnly:
                    case MouseDownAction.ModifySelection:
                        if (isMoving)
                        {
                            switch (this.mouseDownAction)
                            {
                                case MouseDownAction.Reparenting:
                                case MouseDownAction.ReparentingOnly:
                                    this.MouseMoveSelection(point, true);
                                    break;
                                case MouseDownAction.ModifySelection:
                                    if (mouseDownKnob == NMKnob.None)
                                    {
                                        this.MouseMoveSelection(point, true);
                                    }
                                    else
                                    {
                                        this.MouseMoveKnob(point, true);
                                    }
                                    break;
                            }
                        }
                        break;

                    #endregion

                    #region SelectRect

                    case MouseDownAction.SelectRect:
                        {
                            this.UpdateSelectionFromRect();
                            if (this.MapUI.GraphicsSelection.Count == 0)
                            {
                                var br = Map.GraphicUnderPoint(point, null, GraphicEnumFlags.Boundaries, false) as NMBoundary;
                                if (br != null)
                                {
                                    this.MapUI.GraphicsSelection.SelectExclusive(new[] { (NMGraphic)br });
                                }
                            }
                            break;
                        }

                    #endregion

                    #region ZoomArea

                    case MouseDownAction.ZoomArea:
                        ZoomAndScrollToRectangle(ZoomAreaRectangle);
                        ZoomAreaRectangle = RectangleF.Empty;
                        break;

                    #endregion
                }

                #endregion

                UpdateMapCanvas();

                // release dragged graphic
                this.draggedGraphic = null;

                // Hide any snaplines.
                this.DismissSnapLines();

                // Discard refs to cache objects
                this.snapLinesBranchBoundaries = null;
                this.rubberBandSelectableGraphicsTmp = null;

                //  clean up
                this.SelectionRect = Rectangle.Empty;
                this.mouseDownGraphic = null;
                this.mouseDownAction = MouseDownAction.Nothing;
                this.selection0 = null;
            }
            finally
            {
                // This part must/will run even on exception
                this.Invalidate(this.MapUI.TempLinkLine);
                this.MapUI.TempLinkLine = null;
                this.mouseDownAction = MouseDownAction.Nothing;
                DragAnimation = null;
                GraftAnimation = null;
                Capture = false;

                if (this.mouseDownInfo != null)
                    this.mouseDownInfo.Dispose();
                this.mouseDownInfo = null;

            }
        }

        private void CreateReparentImage()
        {
            if (this.mouseDownInfo == null || this.mouseDownInfo.MovingGraphics == null || this.mouseDownInfo.MovingGraphics.Length == 0) return;
            RectangleF bounds = this.mouseDownInfo.MovingGraphics[0].Branch.BranchBounds;
            for (int i = 1; i < mouseDownInfo.MovingGraphics.Length; i++)
            {
                RectangleF r = this.mouseDownInfo.MovingGraphics[i].Branch.BranchBounds;
                bounds = RectangleF.Union(bounds, r);
            }

            Rectangle area = Rectangle.Ceiling(bounds);
            this.DragingForm.Image = Map2Image.ToBitmap(this.Map, area);
            this.DragingForm.MouseOffset = new Size(-DragingForm.Image.Width / 2, -DragingForm.Image.Height - 9);
            this.DragingForm.Opacity = 0.8f;
        }


        /// <summary>
        /// Move graphics in this.mouseDownInfo.MovingGraphics to the mouse location, or prepare them for reparenting.
        /// </summary>
        /// <param name="p">Current mouse location</param>
        /// <param name="commit">True when the mouse button was released</param>
        private void MouseMoveSelection(PointF p, bool commit)
        {
            if (mouseDownInfo == null)
            {
                //  sanity check failed, get out of here
                mouseDownAction = MouseDownAction.Nothing;
                return;
            }

            switch (mouseDownAction)
            {
                case MouseDownAction.Reparenting:
                case MouseDownAction.ReparentingOnly:
                case MouseDownAction.ModifySelection:
                    {
                        if (mouseDownInfo == null ||
                            mouseDownInfo.MovingGraphics == null || mouseDownInfo.MovingGraphics.Length == 0)
                        {
                            //  sanity check failed, get out of here
                            mouseDownAction = MouseDownAction.Nothing;
                            return;
                        }
                        var layoutMode = (LayoutAssistanceMode)LayoutMode;

                        // if multiple graphics are selected there's no holding back
                        if (mouseDownInfo.MovingGraphics.Length > 1 && layoutMode != LayoutAssistanceMode.FreeLayout)
                        {
                            string errorCaption = MsgStr.MultipleSelection;
                            string errorText = MsgStr.CannotMoveUnlessFreeLayoutMode;
                            if (MessageBoxEx.Show(errorText, errorCaption, MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                            {
                                mouseDownAction = MouseDownAction.Nothing;
                                return;
                            }
                            LayoutMode = LayoutAssistanceMode.FreeLayout;
                            layoutMode = LayoutAssistanceMode.FreeLayout;
                        }

                        var graphic = mouseDownInfo.MovingGraphics[0];

                        // link lines are not moved this way
                        if (graphic is NMLinkLine)
                        {
                            mouseDownAction = MouseDownAction.Nothing;
                            return;
                        }

                        var oldGraphicBounds = graphic.Bounds;
                        PointF reqPos = new PointF();
                        reqPos.X = p.X + mouseDownInfo.mouseOffsetInGraphic.X;
                        reqPos.Y = p.Y + mouseDownInfo.mouseOffsetInGraphic.Y;
                        var dp = new PointF(reqPos.X - oldGraphicBounds.Location.X, reqPos.Y - oldGraphicBounds.Location.Y);

                        if (mouseDownInfo.GraftCopy)
                        {
                            // check below symbol starting mode ReparentingOnly, Reparenting, ModifySelection
                            switch (mouseDownAction)
                            {
                                case MouseDownAction.ReparentingOnly:
                                    mouseDownAction = MouseDownAction.ReparentingOnly;
                                    break;
                                case MouseDownAction.Reparenting:
                                case MouseDownAction.ModifySelection:
                                    mouseDownAction = MouseDownAction.Reparenting;
                                    break;
                            }
                            this.RestoreMouseDownPosition(false);
                        }
                        else if (graphic.Branch == Map.Root)
                        {
                            mouseDownAction = MouseDownAction.ModifySelection;
                        }
                        else
                        {

                            if (mouseDownInfo.MovingGraphics.Length > 1)
                            {
                                switch (mouseDownAction)
                                {
                                    case MouseDownAction.ReparentingOnly:
                                        mouseDownAction = MouseDownAction.ReparentingOnly;
                                        break;
                                    case MouseDownAction.Reparenting:
                                    case MouseDownAction.ModifySelection:
                                        mouseDownAction = MouseDownAction.ModifySelection;
                                        break;
                                }
                            }
                            else if (graphic.IsLinkedGraphics)
                            {
                                mouseDownAction = MouseDownAction.ModifySelection;
                            }
                            else
                            {
                                bool moveGraphics = true;

                                switch (mouseDownAction)
                                {
                                    case MouseDownAction.Reparenting:
                                    case MouseDownAction.ModifySelection:
                                        switch (layoutMode)
                                        {
                                            case LayoutAssistanceMode.AssistedLayout:
                                                moveGraphics = graphic.Branch != null && graphic.Branch.LayoutEngine.IsLooseLayoutAllowingMove(graphic, ref reqPos);
                                                dp = new PointF(reqPos.X - oldGraphicBounds.Location.X, reqPos.Y - oldGraphicBounds.Location.Y);
                                                break;
                                            case LayoutAssistanceMode.ControlledLayout:
                                                moveGraphics = !graphic.IsBranchMainGraphic;
                                                break;
                                            case LayoutAssistanceMode.FreeLayout:
                                                // nothing to do here.
                                                break;
                                        }

                                        if (moveGraphics)
                                        {
                                            mouseDownAction = MouseDownAction.ModifySelection;
                                        }
                                        else
                                        {
                                            mouseDownAction = MouseDownAction.Reparenting;
                                        }
                                        break;
                                }
                            }
                        }

                        mouseDownInfo.UpdateGraftOperationWithGraphicsAndMouseLocation(p);

                        // confirm mouse up event i.e. commit
                        if (commit)
                        {
                            // reparenting
                            if (mouseDownInfo.GraftTarget != null && mouseDownInfo.GraftOperation != ReparentOperation.Moving)
                            {
                                this.DoGrafting();
                            }
                            else
                            {

                                // modifying selection
                                if (snapLines != null && snapLines.Count > 0)
                                {
                                    // snap (at least one rlevant) graphic to a line of normal slope

                                    // this is the distance we wish to the move the graphic primarily snapped
                                    // to a line, and the graphics in its vicinity
                                    RectangleF r0 = graphic.Bounds;
                                    float dx0 = xSnapTo - r0.Location.X;
                                    float dy0 = ySnapTo - r0.Location.Y;
                                    dp = new PointF(dx0, dy0);
                                }

                                if (mouseDownAction == MouseDownAction.ModifySelection)
                                {
                                    // translate graphic(s)
                                    if (dp.X != 0 || dp.Y != 0)
                                    {
                                        this.TranslateGraphics(mouseDownInfo.MovingGraphics, dp);
                                    }

                                }
                            }

                            // dismiss snaplines and the dragging image
                            this.DismissSnapLines();
                            DragingForm.Visible = false;


                            mouseDownInfo.Dispose();

                            return;
                        }

                        // move only
                        switch (this.mouseDownAction)
                        {
                            case MouseDownAction.Reparenting:
                            case MouseDownAction.ReparentingOnly:
                                if (!DragingForm.Visible)
                                {
                                    this.CreateReparentImage();
                                    this.DragingForm.MoveToMouse();
                                    DragingForm.Visible = true;
                                    this.Focus();
                                }
                                DismissSnapLines();
                                DragingForm.MoveToMouse();
                                break;
                            case MouseDownAction.ModifySelection:
                                    DragingForm.Visible = false;
                                    if (dp.X != 0 || dp.Y != 0)
                                    {
                                        this.TranslateGraphics(mouseDownInfo.MovingGraphics, dp);
                                    }
                                    if (NMPreferences.Instance.SnapLines &&
                                        mouseDownInfo.MovingGraphics.Length == 1 &&
                                        (layoutMode != LayoutAssistanceMode.ControlledLayout) &&
                                        !graphic.Branch.AttachedGraphics.Contains(graphic) &&
                                        !MapUI.IsBranchSelected(Map.Root))
                                    {
                                        this.DismissSnapLines();

                                        // Generate snaplines for alignment purpose..
                                        snapLines = new List<NSnapLine>();
                                        this.SnapLinesFor(graphic); // Side effect: Modifes graphic's position
                                        InvalidateSnapLines();
                                    }
                                break;
                        }
                    }
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }


        /// <summary>
        /// Moves the number of graphics using a location shift.
        /// In canvas view the main graphic of the root branch scrolls the canvas instead of being moved.
        /// </summary>
        /// <param name="graphics">Graphics to move</param>
        /// <param name="dp">Distance to move</param>
        private void TranslateGraphics(NMGraphic[] graphics, PointF dp)
        {
            // move everything in tandem
            foreach (var g in graphics)
            {
                if (!PageView && g.Branch != null && g.Branch.IsRoot && g.IsBranchMainGraphic)
                {
                    // Move entire canvas (canvas view only)
                    AutoScrollPosition = new PointF(AutoScrollPosition.X - dp.X, AutoScrollPosition.Y - dp.Y);
                    continue;
                }
                g.Location += new SizeF(dp);
            }

        }


        /// <summary>
        /// Indicates association of link with rest of document.
        /// </summary>
        private GraftingAnimation GraftAnimation
        {
            get { return this.graftAnimation; }
            set
            {
                this.Animations.Remove(this.graftAnimation);
                this.graftAnimation = value;
                this.Animations.Add(this.graftAnimation);
            }
        }

        /// <summary>
        /// Restores mouse down graphic's positions.
        /// Moves the dragged graphics back to where they were when the mouse button went down.
        /// </summary>
        private void RestoreMouseDownPosition(bool commit)
        {
            if (this.mouseDownInfo == null || this.mouseDownInfo.MovingGraphics == null || this.mouseDownInfo.MovingGraphics.Length == 0) return;
            var graphic = this.mouseDownInfo.MovingGraphics[0];
            PointF p = graphic.Bounds.Location;
            PointF p0 = this.mouseDownInfo.Graphics0Pos0;
            SizeF dp = new SizeF(p0.X - p.X, p0.Y - p.Y);
            if (dp.Width == 0 && dp.Height == 0) return;
            foreach (NMGraphic g in mouseDownInfo.MovingGraphics)
                g.Location += dp;
        }


        /// <summary>
        /// Grafts the branches of the dragged graphics onto the graft target.
        /// </summary>
        /// <remarks>
        /// Depending on the graft operation the branches become children of the target or siblings
        /// above or below it. When copying, clones of the branches are grafted.
        /// </remarks>
        private void DoGrafting()
        {
            if (this.mouseDownInfo.MovingGraphics == null || this.mouseDownInfo.MovingGraphics.Length == 0) return;
            if (this.mouseDownInfo.CanGraft == false) return;
            if (this.mouseDownInfo == null) return;
            if (this.mouseDownInfo.GraftTarget == null || this.mouseDownInfo.GraftOperation == ReparentOperation.Moving) return;

            //
            // Find grafting result parent
            //
            NMMapBranch parent = null;
            switch (mouseDownInfo.GraftOperation)
            {
                case ReparentOperation.GraftAsAboveSibling:
                case ReparentOperation.GraftAsBelowSibling:
                    {
                        parent = mouseDownInfo.GraftTarget.Parent;
                        break;
                    }
                case ReparentOperation.GraftAsChild:
                case ReparentOperation.GraftRoot:
                default:
                    {
                        parent = mouseDownInfo.GraftTarget;
                        break;
                    }
            }
            //
            // Find grafting result set
            //
            var newChildren = new Set<NMMapBranch>();
            foreach (NMGraphic g in mouseDownInfo.MovingGraphics)
            {
                if (g.IsBranchMainGraphic)
                {
                    if (mouseDownInfo.GraftCopy)
                    {
                        newChildren.Add(g.Branch.Clone());
                    }
                    else
                    {
                        newChildren.Add(g.Branch);
                    }
                }
            }
            //
            // Let model do graft
            // 
            parent.GraftBranches(mouseDownInfo.GraftTarget, !(mouseDownInfo.GraftOperation == ReparentOperation.GraftAsAboveSibling), newChildren);
        }

        /// <summary>
        /// Local method that hides active snaplines from view.
        /// </summary>
        private void DismissSnapLines()
        {
            if (snapLines == null) return;
            InvalidateSnapLines();
            foreach (NSnapLine nsl in snapLines) nsl.Dispose();
            snapLines = null;
        }
        #endregion
    }
}
