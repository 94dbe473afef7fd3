#region Using

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PowerGui.Controls;
using MineTro.Data;
using MineTro.Utils;
using MineTro.Data.Graphics;
using System.Collections.Generic;
using System.Media;

#endregion

using NMImage = MineTro.Data.Graphics.NMImage;

namespace MineTro.GUI
{
	public partial class NovaView : ScrollView, IEditTarget
	{
        #region MouseDown Action Enum

        #region Autoscroll

        public bool AutoMouseScroll {
            get {
                return autoScroll != null && autoScroll.Enabled;
            }
            set {
                if (value && IsMouseScroll)
                    return;


                if (autoScroll == null)
                {
                    if (value)
                    {
                        autoScroll = new Timer();
                        autoScroll.Tick += new EventHandler(HAutoScroll);

                        autoScroll.Interval = 50;
                    }
                }
                if (autoScroll != null)
                    autoScroll.Enabled = value;
            }
        }

        void HAutoScroll(object sender, EventArgs e) {
            if (!Capture) {
                // mouse is not down
                AutoMouseScroll = false;
                return;
            }


            Point mp = PointToClient(MousePosition);
            Rectangle client = DisplayRectangle;

            if (client.Contains(mp) || client.Width < 1 || client.Height < 1)
                return;


            float ws = 0, hs = 0; // propertional scroll
            if (mp.X < client.X)
                ws = (float) (mp.X - client.X) / client.Width;
            else if (mp.X > client.Right)
                ws = (float) (mp.X - client.Right) / client.Width;
            if (mp.Y < client.Y)
                hs = (float) (mp.Y - client.Y) / client.Height;
            else if (mp.Y > client.Bottom)
                hs = (float) (mp.Y - client.Bottom) / client.Height;


            PropertionalScroll(ws * 0.5f, hs * 0.5f);
        }

        #endregion

        MouseDownAction mouseDownAction {
            get {
                return _mouseDownAction;
            }
            set {
                if (_mouseDownAction == value)
                    return;

                // mouse down -> mouse up
                MouseDownAction action0 = MouseDownAction.Nothing;
                switch (_mouseDownAction) {
                    case MouseDownAction.Reparenting:
                    case MouseDownAction.ReparentingOnly:
                    case MouseDownAction.ModifySelection:
                        action0 = MouseDownAction.ModifySelection;
                        break;
                    case MouseDownAction.DragEnclosedGraphics:
                    case MouseDownAction.DragLinkLine:
					case MouseDownAction.ZoomArea:
                        action0 = _mouseDownAction;
                        break;
                    case MouseDownAction.AddBranchAtPoint:
                    case MouseDownAction.AddChild:
                    case MouseDownAction.AddSibling:
                    default:
                        action0 = MouseDownAction.Nothing;
                        break;
                }


                _mouseDownAction = value;

                
                MouseDownAction action1 = MouseDownAction.Nothing;
                switch (_mouseDownAction) {
                    case MouseDownAction.Reparenting:
                    case MouseDownAction.ReparentingOnly:
                    case MouseDownAction.ModifySelection:
                        action1 = MouseDownAction.ModifySelection;
                        break;
                    case MouseDownAction.DragEnclosedGraphics:
                    case MouseDownAction.DragLinkLine:
                    case MouseDownAction.ZoomArea:
                        action1 = _mouseDownAction;
                        break;
                    case MouseDownAction.AddBranchAtPoint:
                    case MouseDownAction.AddChild:
                    case MouseDownAction.AddSibling:
                    default:
                        action1 = MouseDownAction.Nothing;
                        break;
                }
                

                // undo
                if (action0 != action1) {
                    if (action0 == MouseDownAction.Nothing) {
                        string desc = "";
                        switch (action1) {
                            case MouseDownAction.ModifySelection:
                            case MouseDownAction.DragEnclosedGraphics:
                            case MouseDownAction.DragLinkLine:
                                desc = MsgStr.MoveBranches;
                                break;
							case MouseDownAction.ZoomArea:
								desc = MsgStr.Zooming;
								break;
                        }
                        _mouseDownUndoGroup = Map.UndoManager.BeginGroup(desc);
                        Map.BeginUpdatingMapCanvas();
                    }
                    else if (action1 == MouseDownAction.Nothing) {
                        if (Map.IsUpdatingMapCanvas)
                            Map.EndUpdatingMapCanvas();

                        if (_mouseDownUndoGroup != null)
                            _mouseDownUndoGroup.Dispose();
                        _mouseDownUndoGroup = null;
                    }
                }
            }
        }

        Dictionary<NMGraphic, NMGraphic> GetSelectableGraphics(GraphicEnumFlags grFlags) {
            grFlags |= GraphicEnumFlags.AttachedGraphics;
            Dictionary<NMGraphic, NMGraphic> dictTmp = new Dictionary<NMGraphic, NMGraphic>();
            if (Map == null)
                return dictTmp;

            foreach (NMGraphic gr in Map.AllGraphics(grFlags)) {
                foreach (NMGraphic selGr in gr.SelectableGraphics)
                    dictTmp[selGr] = selGr;
            }

            return dictTmp;
        }

        #endregion








        ////////////////////////////////////////////////////////////
        // Scroll position and Zoom

        #region ProssibilityScroll Proterties

        protected override void OnMouseWheel(MouseEventArgs e) {
            base.OnMouseWheel (e);

            if (Map != null && e.Delta != 0) {
                if (Control.ModifierKeys == Keys.Control) { // zoom
                    float ds = MapZoom;

                    MapZoom = e.Delta > 0 ? 0.9f * ds : 1.1f * ds;
                }
                else if (Control.ModifierKeys == (Keys.Control | Keys.Shift)) { // scale
                    float ds = MapScale;

                    MapScale = e.Delta > 0 ? 0.9f * ds : 1.1f * ds;
                }
            }
        }

        #endregion

        #region Move and resize
        protected void SelectNextBranch(Keys k) {
            IList<NMGraphic> selgs = MapUI.SelectedGraphics;
            if (selgs == null || selgs.Count == 0) {
                SelectRoot();
                return;
            }
            else if (selgs.Count > 1) {
                SystemSounds.Beep.Play();
                return;
            }

            Invalidate(GetSelectedGraphics());

            NMMapBranch selBranch = selgs[0].Branch;
            switch (k & Keys.KeyCode) {
                case Keys.Up:
                    if (selBranch == Map.Root) {
                        IList<NMMapBranch> sibs = selBranch.Children;
                        if (sibs.Count > 0)
                            Select(sibs[0]);
                        else 
                            SystemSounds.Beep.Play();
                    }
                    else {
                        IList<NMMapBranch> sibs = selBranch.Parent.Children;
                        int index = sibs.IndexOf(selBranch);
                        if (index != -1) {
                            int count = sibs.Count;
                            index = (index + count - 1) % count;
                            
                            Select(sibs[index]);
                        }
                    }
                    break;
                    
                case Keys.Down:
                    if (selBranch == Map.Root) {
                        IList<NMMapBranch> sibs = selBranch.Children;
                        if (sibs.Count > 0)
                            Select(sibs[sibs.Count - 1]);
                        else 
                            SystemSounds.Beep.Play();
                    }
                    else {
                        IList<NMMapBranch> sibs = selBranch.Parent.Children;
                        int index = sibs.IndexOf(selBranch);
                        if (index != -1) {
                            int count = sibs.Count;
                            index = (index + 1) % count;
                            
                            Select(sibs[index]);
                        }
                    }
                    break;
                    
                case Keys.Left: {
                    // root branch position of map gets diff result in RTL mode,
                    // so we have to calculation the center of root branch position every time
                    PointF rootCenter = Geometry.Middle(Map.Root.MainGraphic.Bounds);
                    float rootX = rootCenter.X;
                    
                    if (selBranch == Map.Root) {
                        // first branch first
                        IList<NMMapBranch> children = selBranch.Children;
                        foreach (NMMapBranch b in selBranch.Children) {
                            PointF c = Geometry.Middle(b.MainGraphic.Bounds);
                            if (c.X < rootX) {
                                Select(b);
                                break;
                            }
                        }
                    }
                    else {
                        PointF c = Geometry.Middle(selBranch.MainGraphic.Bounds);
                        if (c.X < rootX) {
                            // left side
                            if (selBranch.Children != null && selBranch.Children.Count > 0)
                                Select(selBranch.Children[0]);
                            else 
                                SystemSounds.Beep.Play();
                        }
                        else {
                            Select(selBranch.Parent);
                        }
                    }
                }
                break;
                    
                    
                case Keys.Right: {
                    // root branch position of map gets diff result in RTL mode,
                    // so we have to calculation the center of root branch position every time
                    PointF rootCenter = Geometry.Middle(Map.Root.MainGraphic.Bounds);
                    float rootX = rootCenter.X;
                    
                    
                    if (selBranch == Map.Root) {
                        // first branch first
                        IList<NMMapBranch> children = selBranch.Children;
                        foreach (NMMapBranch b in selBranch.Children) {
                            PointF c = Geometry.Middle(b.MainGraphic.Bounds);
                            if (c.X >= rootX) {
                                Select(b);
                                break;
                            }
                        }
                    }
                    else {
                        PointF c = Geometry.Middle(selBranch.MainGraphic.Bounds);
                        if (c.X >= rootX) {
                            // right side
                            if (selBranch.Children != null && selBranch.Children.Count > 0)
                                Select(selBranch.Children[0]);
                            else 
                                SystemSounds.Beep.Play();
                        }
                        else {
                            Select(selBranch.Parent);
                        }
                    }
                }
                break;

            }

            Invalidate(GetSelectedGraphics());
        }


        public bool Select(string branchTitle) {
            if (branchTitle == null)
                return false;

            if (Map == null || string.IsNullOrEmpty(branchTitle))
                return false;

            // select branch with title, search from root
            NMMapBranch root = Map.Root;
            if (root == null)
                return false;

            return Select(branchTitle, root);
        }

        public bool Select(string branchTitle, NMMapBranch from) {
            if (branchTitle == null)
                return false;

            branchTitle = branchTitle.Trim().ToLower();

            if (branchTitle == "")
                return false;


            if (from.EnclosedTextArea.Text.String.ToLower().Trim() == branchTitle) {
                Select(from);
                return true;
            }

            foreach (NMMapBranch child in from.Children) {
                if (Select(branchTitle, child))
                    return true;
            }
            return false;
        }



        public void Select(NMMapBranch branch) {
            if (branch == null)
                Select((IList<NMGraphic>) null);
            else if (branch.MainGraphic is NMFlexiBranch)
                Select(new NMGraphic[] { branch.MainGraphic });
            else
                Select(new NMGraphic[] { branch.EnclosedTextArea });
        }

        public void Select(params NMGraphic[] graphics) {
            Select((IList<NMGraphic>) graphics);
        }
        public void Select(IList<NMGraphic> graphics) {
            MapUI.GraphicsSelection.SelectExclusive(graphics);

            StopEditing();

            if (graphics == null || graphics.Count == 0)
                return;

            Rectangle rect = new Rectangle();
            foreach (NMGraphic g in graphics) {
                if (g == null)
                    continue;

                if (rect.Width == 0)
                    rect = Rectangle.Ceiling(g.DrawingBounds());
                else
                    rect = Rectangle.Union(rect, Rectangle.Ceiling(g.DrawingBounds()));
            }

            if (rect.Width == 0 && rect.Height == 0)
                return;


            // adjust scroll position to ensure the visiblity of the selection
            ScrollToVisible(rect);



            OnSelectionChanged();
        }

        public void ScrollSelectionToVisible() {
            bool fst = true;
            RectangleF selBounds = new RectangleF();
            foreach (NMGraphic g in MapUI.SelectedGraphics) {
                if (fst) {
                    selBounds = g.DrawingBounds();
                } else {
                    selBounds = RectangleF.Union(selBounds, g.DrawingBounds());
                }
                fst = false;
            }
            if (!fst) {
                ScrollToVisible(selBounds);
            }
        }

        public RectangleF GetSelectionRectangle() {
            bool fst = true;
            RectangleF selBounds = new RectangleF();
            foreach (NMGraphic g in MapUI.SelectedGraphics) {
                if (fst) {
                    selBounds = g.DrawingBounds();
                } else {
                    selBounds = RectangleF.Union(selBounds, g.DrawingBounds());
                }
                fst = false;
            }
            return selBounds;
        }

        void OnSelectionChange(IEnumerable<NMGraphic> graphics) {
            Invalidate(graphics);
            if (selectionChanged != null)
                selectionChanged(this, EventArgs.Empty);
        }
        void OnSelectionChanged() {
            Invalidate(GetSelectedGraphics());
            if (selectionChanged != null)
                selectionChanged(this, EventArgs.Empty);
        }
        public event EventHandler SelectionChanged {
            add {
                selectionChanged += value;
            }
            remove {
                selectionChanged -= value;
            }
        }
        #endregion


        #region Mouse Move, Up Handler

        ///////////////////////////////////////////////////////////////////
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();

            // finish editing
            StopEditing();

            if (Mode == ViewMode.Drag) 
            {
                mouseDownAction = MouseDownAction.Nothing;
                return;
            }

			AutoMouseScroll = true;

            isMoving = false;

            mouseDownAction = MouseDownAction.Nothing;

            selection0 = GetSelectedGraphics();

            if (Map == null)
                return;

            clientMouseDown = ToClient(e.Location);
            clientMouseLast = clientMouseDown;


            rubberBandSelectableGraphicsTmp = GetSelectableGraphics(GraphicEnumFlags.AllGraphics);

            mouseDownGraphic = Map.GraphicUnderPoint(clientMouseDown, selection0, GraphicEnumFlags.AllGraphics, false);
            if (e.Button != MouseButtons.Left)
                return;

            if (Mode == ViewMode.LinkLine) {
                NMGraphic gr = GraphicToLinkToFrom(mouseDownGraphic);
                if (gr != null)
                    mouseDownAction = MouseDownAction.DragLinkLine;
                return;
            }
            else if (Mode == ViewMode.AddChild) {
                if (mouseDownGraphic != null)
                    mouseDownAction = MouseDownAction.AddChild;
                return;
            }
            else if (Mode == ViewMode.AddSibling) {
                if (mouseDownGraphic != null)
                    mouseDownAction = MouseDownAction.AddSibling;
                return;
            }
            else if (Mode == ViewMode.AddBranchAtPoint) {
                mouseDownAction = MouseDownAction.AddBranchAtPoint;
                return;
            }
			else if (Mode == ViewMode.Zoom) {
				mouseDownAction = MouseDownAction.ZoomArea;
                return;
            }
            else if (mouseDownGraphic != null) {
                if (mouseDownGraphic == mouseDownGraphic.Branch.MainGraphic) {
                    if (mouseDownGraphic.Branch.Children.Count > 0 && !mouseDownGraphic.Branch.IsRoot) {
                        RectangleF rect = mouseDownGraphic.Branch.BoundsOfShowAndHideImage();
                        if (rect.Contains(clientMouseDown)) {
                            mouseDownAction = MouseDownAction.CollapseGlyph;
                            return;
                        }
                    }

                    if (mouseDownGraphic.KnobAt(clientMouseDown) == NMKnob.None) {
                        if (mouseDownGraphic.Branch.RectOfRightEndGraphics().Contains(clientMouseDown)) {
                            mouseDownAction = MouseDownAction.RightEndGraphics;
                            return;
                        }
                    }
                }


                foreach (NMEnclosedGraphic g in mouseDownGraphic.Branch.EnclosedGraphics) {
                    if (g.Graphic == mouseDownGraphic) {
                        // drag image from `NMImage` and `NMOutlineNumber` inside
                        byte[] data = null;
                        string dataType = null;
                        if (g.Graphic is NMImage) {
                            dataType = NMDataTypes.Adornment;
                            data = ((NMImage) g.Graphic).GetImageData();
                        }
                        else {
                            dataType = NMDataTypes.OutlineNumber;
                        }
                        
                        mouseDownAction = MouseDownAction.DragEnclosedGraphics;
                        draggedGraphic = g;

                        DataObject dobj = new DataObject ();
                        dobj.SetData(dataType, g);
                        if (data != null)
                            dobj.SetData(NMDataTypes.ImageData, data);

                        StartDraging(DragDropEffects.All, dobj, Rectangle.Ceiling(g.Graphic.Bounds));
                        return;
                    }
                }
            }
            if (Mode == ViewMode.Graft) {
                if (mouseDownGraphic == null)
                    return;

                bool isAttached = mouseDownGraphic.Branch.AttachedGraphics.Contains(mouseDownGraphic);
                bool isRoot = mouseDownGraphic.Branch == Map.Root;

                if (!isAttached && !isRoot) {
                    // reparnting only, no graft animation
                    if (!IsOnMouseDownSelectWithKeyboard(mouseDownGraphic))
                        mouseDownAction = MouseDownAction.Nothing;
                    else {
                        mouseDownAction = MouseDownAction.ReparentingOnly;

                        InitMouseMoveVars();
                    }

                    return;
                }
            }

            mouseDownAction = MouseDownAction.SelectRect;
            mouseDownKnob = NMKnob.None;

            Invalidate(selection0);
            if (mouseDownGraphic != null) {
                // process individual, enclosedGraphice case, select textarea instead

                if (!mouseDownGraphic.CanBeSelected()) {
                    IEnumerable<NMGraphic> selEnumGs =  mouseDownGraphic.SelectableGraphics;
                    mouseDownGraphic = null;
                    foreach (NMGraphic g in selEnumGs) {
                        mouseDownGraphic = g;
                        break;
                    }
                }

                if (mouseDownGraphic != null) {
                    mouseDownAction = MouseDownAction.ModifySelection;
                    mouseDownKnob = mouseDownGraphic.KnobAt(clientMouseDown);
                    if (!selection0.Contains(mouseDownGraphic))
                        mouseDownKnob = NMKnob.None;

                    if (!IsOnMouseDownSelectWithKeyboard(mouseDownGraphic)) {
                        mouseDownAction = MouseDownAction.Nothing;
                        return;
                    }

                    InitMouseMoveVars();
                    OnSelectionChanged();
                }
            }
        }

        bool IsOnMouseDownSelectWithKeyboard(NMGraphic graphic) {
            if (graphic != null) {
                switch (CurrentSelectionMode) {
                    case SelectionMode.Add:
                        MapUI.GraphicsSelection.Select(graphic);
                        return true;
                    case SelectionMode.Xor:
                        if (MapUI.GraphicsSelection.IsSelected(graphic)) {
                            MapUI.GraphicsSelection.DeSelect(graphic);
                            mouseDownKnob = NMKnob.None;
                            return false;
                        }
                        else
                            MapUI.GraphicsSelection.Select(graphic);
                        return true;
                    default:
                        if (PresentationMode && CurrentPresentationNode != graphic.Branch) {
                            // presentation mode
                            MapUI.GraphicsSelection.DeSelectAll();

                            PresentBranch(graphic.Branch);

                            return true;
                        }
                        else {
                            if (!MapUI.GraphicsSelection.IsSelected(graphic))
                                MapUI.GraphicsSelection.SelectExclusive(graphic);
                        }
                        return true;
                }
            }

            return false;
        }
        

        
        SelectionMode CurrentSelectionMode {
            get {
                Keys ks = Control.ModifierKeys;
                if ((ks & Keys.Control) != 0)
                    return SelectionMode.Xor;
                if ((ks & Keys.Shift) != 0)
                    return SelectionMode.Add;
                return SelectionMode.Single;
            }
        }

        void InitMouseMoveVars() {
            InitSnapLinesBranchBoundaries();

            mouseDownInfo = new MouseDownInfo(this, clientMouseDown);
        }

        void InitSnapLinesBranchBoundaries() {
            snapLinesBranchBoundaries = new List<RectangleF>();

            if (NMPreferences.Instance.SnapLines) {
                foreach (NMMapBranch b in Map.AllBranches()) {
                    if (MapUI.IsBranchSelected(b) || MapUI.IsAnyParentSelected(b) || 
                        b.IsHidden || b.IsRoot)
                        continue;

                    snapLinesBranchBoundaries.Add(b.BranchBounds);
                }
            } 
        }

        ////
        protected override void OnMouseClick(MouseEventArgs e) {
            base.OnMouseClick (e);

            PointF clientMouse = ToClient(e.Location);
            NMGraphic mouseClickGraphic = Map == null ? null : Map.GraphicUnderPoint(clientMouse, MapUI.SelectedGraphics, true);

            if (mouseDownAction == MouseDownAction.Nothing) {
                if (e.Button == MouseButtons.Right && Mode != ViewMode.Drag) {
                    if (mouseClickGraphic != null) {
                        if (!MapUI.GraphicsSelection.IsSelected(mouseClickGraphic))
                            MapUI.GraphicsSelection.SelectExclusive(mouseClickGraphic);
                    }
                    
                    OnContextMenuEvent (new NovaViewContextMenuEventArgs(mouseDownGraphic == null ? NovaViewContextMenuEventArgs.ContextMenuType.Background
                        : NovaViewContextMenuEventArgs.ContextMenuType.Graphic,
                        ContextMenuReason.MouseBlankAreaRight, this, e.Location));
                }

                return;
            }
            

            
            // check and handle hit test of the `first end grahpic` and `info`
            if (mouseDownGraphic != null && mouseDownGraphic == mouseClickGraphic) {
                RectangleF rect;
                switch (mouseDownAction) {
                    case MouseDownAction.RightEndGraphics:
                        rect = mouseClickGraphic.Branch.RectOfRightEndGraphics();
                        if (rect.Contains(clientMouse)) {
                            mouseClickGraphic.Branch.HandleRightEndGraphicsClick(clientMouse,
                                Control.ModifierKeys, RightEndGraphicClickCallbackObject);
                        }
                        break;
                    case MouseDownAction.CollapseGlyph:
                        rect = mouseClickGraphic.Branch.BoundsOfShowAndHideImage();
                        if (rect.Contains(clientMouse)) {
                            mouseClickGraphic.Branch.HandleRightEndGraphicsClick(clientMouse,
                                Control.ModifierKeys, RightEndGraphicClickCallbackObject);
                        }
                        break;
                }
            }
        }

        NMMapBranch.ClickCallbacks RightEndGraphicClickCallbackObject {
            get {
                if (_rightEndGraphicClickCallbackObject == null) {
                    _rightEndGraphicClickCallbackObject = new NMMapBranch.ClickCallbacks (
                        new NMMapBranch.ClickCallbacks.BranchAction (TextIndicatorClickedCallback),
                        new NMMapBranch.ClickCallbacks.BranchHyperlinkAction (EditHyperlink),
                        new NMMapBranch.ClickCallbacks.HyperlinkAction (FollowHyperlink),
                        new NMMapBranch.ClickCallbacks.BranchAction(ScreenwritingTextIndicatorClickedCallback)
                    );
                }

                return _rightEndGraphicClickCallbackObject;
            }
        }


        void TextIndicatorClickedCallback (NMMapBranch branch) {
            // select the branch
            MapUI.GraphicsSelection.SelectExclusive(branch.MainGraphic);

            if (branchNotesClicked != null)
                branchNotesClicked(this, new GenericEventArgs<NMMapBranch>(branch));
        }

        public event EventHandler<GenericEventArgs<NMMapBranch>> BranchNotesClicked {
            add {
                branchNotesClicked += value;
            }
            remove {
                branchNotesClicked -= value;
            }
        }

        void ScreenwritingTextIndicatorClickedCallback(NMMapBranch branch) {
            // select the branch
            MapUI.GraphicsSelection.SelectExclusive(branch.MainGraphic);

            if (screenwritingTextIndicatorClicked != null)
                screenwritingTextIndicatorClicked(this, new GenericEventArgs<NMMapBranch>(branch));
        }

        public event EventHandler<GenericEventArgs<NMMapBranch>> ScreenwritingtextIndicatorClicked {
            add {
                screenwritingTextIndicatorClicked += value;
            }
            remove {
                screenwritingTextIndicatorClicked -= value;
            }
        }

        void EditHyperlink(NMMapBranch branch, NMHyperlink value) {
            if (NMRuntime.IsExpressVersion) {
                // do nothing
                return;
            }

            using (HyperlinkSettingsDialog dlg = new HyperlinkSettingsDialog()) {
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.EditBranch(branch);
            }
        }

        void FollowHyperlink(NMHyperlink value) {
            NMRuntime.OnFollowLinkURL(this, value);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e) {
            base.OnMouseDoubleClick (e);

            if (mouseDownAction == MouseDownAction.Nothing)
                return;

            PointF clientMouse = ToClient(e.Location);
            NMGraphic mouseClickGraphic = Map.GraphicUnderPoint(clientMouse, MapUI.SelectedGraphics, true);

            // check and handle hit test of the `first end grahpic` and `info`
            if (mouseDownGraphic != null && mouseDownGraphic == mouseClickGraphic) {
                switch (mouseDownAction) {
                    case MouseDownAction.ModifySelection:
                        if (mouseClickGraphic is NMTextArea) {
                            StartEditing((NMTextArea) mouseClickGraphic);
                        }
                        else if (mouseClickGraphic == mouseClickGraphic.Branch.MainGraphic) {
                            StartEditing(mouseClickGraphic.Branch.EnclosedTextArea);
                        } else {
                            OnGraphicDoubleClicked(mouseClickGraphic);
                        }
                        break;
                }
            }
        }

        public event EventHandler<GenericEventArgs<NMGraphic>> GraphicDoubleClicked {
            add {
                graphicDoubleClicked += value;
            }
            remove {
                graphicDoubleClicked -= value;
            }
        }

        protected virtual void OnGraphicDoubleClicked(NMGraphic graphic) {
            if (graphicDoubleClicked != null) {
                graphicDoubleClicked(this, new GenericEventArgs<NMGraphic>(graphic));
            }
        }

        NMGraphic GraphicToLinkToFrom(NMGraphic gr) {
            if (gr == null)
                return null;
            if (gr is ConnectionGraphic || gr is NMLinkLine)
                return null;

            if (gr.Branch.AttachedGraphics.Contains(gr))
                return gr;
            

            return gr.Branch.MainGraphic;
        }
        #endregion


        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);

			linkTip.Hide(this);

            mouseDownAction = MouseDownAction.Nothing;
            DragAnimation = null;
            GraftAnimation = null;

            Capture = false;
        }
    }
}
