/*
 * Displays a map through an NMMapUI in a scrollable view, switches between interaction modes with
 * their cursors and scroll behaviour, and hosts an inline BranchTextEditor for editing one
 * graphic's text. Assigning MapUI, or Map, which wraps a map in a new NMMapUI, tears down the old
 * editor, icons, handlers, scroll position and zoom, then subscribes to the new map's
 * invalidation, zoom, scale, canvas and hidden-children events and to the UI's selection and
 * editing events. Those handlers repaint the affected areas or call UpdateViewCanvas, which sizes
 * the scroll area from the map canvas and recenters. Text editing is driven by
 * MapUI.EditingTextArea: StartEditing sets it, the UI's change event attaches or detaches the
 * lazily built editor, and StopEditing clears it. Zoom and scale are stored on the map as
 * percentages clamped to 20–500.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GNUstep.AppKit;
using MineTro.Data;
using MineTro.Data.Graphics;
using MineTro.GUI.Text;
using PowerGui.Controls;
using PowerGui.Text;
using PowerGui.Utils;
using MineTro.Wpf;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using Timer = System.Windows.Forms.Timer;

namespace MineTro.GUI
{
    public partial class NovaView : ScrollView, IEditTarget
    {
        /// <summary>
        /// Receives the current MapUI and DocIcons every time MapUI is assigned, and is disposed
        /// with the view.
        /// </summary>
        private NMMapDrawing documentUI;
        private ToolTip linkTip;
        private FontCache fontCache;
        /// <summary>
        /// Holds the last Default or Drag mode left outside inverse mode; it can only ever hold one
        /// of those two, and InverseMode falls back to it from any other mode.
        /// </summary>
        private ViewMode _previousMode = ViewMode.Default;
        private ViewMode mode = ViewMode.Default;
        public event EventHandler ModeChanged;
        
        protected void OnModeChanged()
        {
            if (ModeChanged != null) ModeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The setter normalises a negative width or height so the stored rectangle always has a
        /// non-negative size: X=50, Width=-20 becomes X=30, Width=20. The old area is invalidated
        /// before the assignment and the new one after, so both the vacated and the new outline get
        /// repainted.
        /// </summary>
        protected RectangleF ZoomAreaRectangle
        {
            get { return _zoomAreaRectangle; }
            set
            {
                if (value.Width < 0)
                {
                    value.X += value.Width;
                    value.Width = -value.Width;
                }
                if (value.Height < 0)
                {
                    value.Y += value.Height;
                    value.Height = -value.Height;
                }
                InvalidateZoomArea();
                _zoomAreaRectangle = value;
                InvalidateZoomArea();
            }
        }
        private RectangleF _zoomAreaRectangle;
        private bool _inverseMode;
        /// <summary>
        /// Mode and lifetime saved when inverse mode is switched on, restored when it is switched
        /// off.
        /// </summary>
        private ViewMode _modeBeforeInverse;
        private ViewModeLifetime _modeLifetimeBeforeInverse;
        private ViewModeLifetime _modeLifetime;
        public event EventHandler ModeLifeTimeChanged;
        private NMMapUI _mapUI;
        private IList<NMGraphic> _previousSelection;
        private DocumentIcons icons;
        public event EventHandler DocumentChanged;
        /// <summary>
        /// Static, so subscribers hear about a document change in any NovaView; OnDocumentChanged
        /// raises it with the view that changed.
        /// </summary>
        public static event Action<NovaView> SomeMapChanged;
        private bool skipText;
        private NSShadow selectionShadow;
        public bool CanDrawShadow;
        private UndoManager _presentationUndoManager = new UndoManager();
      
        public NovaView()
        {
            // These bounds also get copied onto the text editor when it is created.
            MinZoom = 0.040000003f;
            MaxZoom = 25.0f;
            AllowDrop = true;
            BackColor = SystemColors.Control;
            PageUnit = NMRuntime.PageUnit;
            // Mouse scrolling, wheel zoom and key navigation all start off; the Mode setter turns
            // IsMouseScroll on only for Drag.
            IsMouseScroll = false;
            IsWheelZoom = false;
            IsKeyNavigate = false;
            // Selection shadow: blur radius 6, zero offset, light blue at alpha 196.
            selectionShadow = new NSShadow();
            selectionShadow.SetShadowBlurRadius(6);
            selectionShadow.SetShadowOffset(new SizeF());
            selectionShadow.SetShadowColor(Color.FromArgb(196, Color.LightBlue));
            linkTip = new ToolTip();
            documentUI = new NMMapDrawing();
            fontCache = new FontCache();
            AllowRightMouseScroll = true;
        }

        /// <summary>
        /// Setting MapUI to null runs the full teardown in the MapUI setter (unsubscribing from the
        /// map, disposing the current NMMapUI, the editor and the icons) before the font cache and
        /// drawing are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                MapUI = null;
                fontCache.Dispose();
                documentUI.Dispose();
            }
        }

        #region map layout helpers

        /// <summary>
        /// With a map loaded the value lives on the map; without one the getter reads the global
        /// preferences and the setter does nothing, so the preference itself is never changed here.
        /// The two properties below follow the same rule.
        /// </summary>
        public LayoutAssistanceMode LayoutMode
        {
            get
            {
                return Map == null ? NMPreferences.Instance.LayoutAssistanceMode : Map.LayoutAssistanceMode;
            }
            set
            {
                if (Map == null) return;
                Map.LayoutAssistanceMode = value;
            }
        }

        public BranchOrderingMode BranchNumberingMode
        {
            get
            {
                return Map == null ? NMPreferences.Instance.BranchOrderingMode : Map.BranchOrderingMode;
            }
            set
            {
                if (Map == null) return;
                Map.BranchOrderingMode = value;
            }
        }

        public bool ShowOutlineNumbering
        {
            get
            {
                return Map == null ? NMPreferences.Instance.DisplayingOutlineNumbers : Map.DisplayingOutlineNumbers;
            }
            set
            {
                if (Map == null) return;
                Map.DisplayingOutlineNumbers = value;
            }
        }
     
        #endregion //map layout helpers

        #region mode handling

        /// <summary>
        /// Mode is set before the lifetime; each raises its own changed event only if its value
        /// actually differs.
        /// </summary>
        public void SetMode(ViewMode newMode, ViewModeLifetime lifetime)
        {
            Mode = newMode;
            ModeLifeTime = lifetime;
        }

        public ViewMode Mode
        {
            get
            {
                return mode;
            }
            // A no-op when the value is unchanged. Outside inverse mode the outgoing mode is
            // remembered only if it is Default or Drag. Every real change ends text editing, sets
            // the cursor and mouse scrolling for the new mode, then raises ModeChanged.
            private set
            {
                if (Mode == value) return;

                if (!_inverseMode)
                {
                    if (mode == ViewMode.Default || mode == ViewMode.Drag)
                        _previousMode = mode;
                }

                mode = value;
                // Any mode change ends an active text edit before the cursor is updated.
                StopEditing();
                switch (Mode)
                {
                    case ViewMode.Default:
                    // Any mode without its own case falls here and gets the default cursor with
                    // mouse scrolling off.
                    default:
                        Cursor = Cursors.Default;
                        IsMouseScroll = false;
                        break;
                    case ViewMode.Drag:
                        Cursor = Cursors.SizeAll;
                        IsMouseScroll = true;
                        // Drag lets the mouse scroll the view but turns automatic scrolling off.
                        AutoMouseScroll = false;
                        break;
                    case ViewMode.LinkLine:
                        Cursor = AppCursors.LinkLine;
                        IsMouseScroll = false;
                        break;
                    case ViewMode.AddBranchAtPoint:
                        Cursor = AppCursors.AddChild;
                        IsMouseScroll = false;
                        break;
                    case ViewMode.AddChild:
                        Cursor = AppCursors.AddChild;
                        IsMouseScroll = false;
                        break;
                    case ViewMode.AddSibling:
                        Cursor = AppCursors.AddSibling;
                        IsMouseScroll = false;
                        break;
                    case ViewMode.Graft:
                        Cursor = AppCursors.Graft;
                        IsMouseScroll = false;
                        break;
                    case ViewMode.Zoom:
                        Cursor = AppCursors.Zoom;
                        IsMouseScroll = false;
                        break;
                }
              
                OnModeChanged();
            }
        }


        /// <summary>
        /// Switching on saves the mode and lifetime, then swaps Default and Drag, or from any other
        /// mode goes to the last Default or Drag mode. Example: after leaving Drag for Zoom,
        /// switching on gives Drag and switching off restores Zoom and its lifetime. Because
        /// _inverseMode is set before Mode changes, the Mode setter does not record the temporary
        /// switch into _previousMode; when switching off the flag is already false, so the restore
        /// can record it.
        /// </summary>
        public bool InverseMode
        {
            get
            {
                return _inverseMode;
            }
            set
            {
                if (_inverseMode != value)
                {
                    _inverseMode = value;
                    if (_inverseMode)
                    {
                        _modeBeforeInverse = Mode;
                        _modeLifetimeBeforeInverse = ModeLifeTime;

                        if (mode == ViewMode.Default)
                            Mode = ViewMode.Drag;
                        else if (mode == ViewMode.Drag)
                            Mode = ViewMode.Default;
                        else
                            Mode = _previousMode;
                    }
                    else
                    {
                        Mode = _modeBeforeInverse;
                        ModeLifeTime = _modeLifetimeBeforeInverse;
                    }
                }
            }
        }

        /// <summary>
        /// Only settable through SetMode or the inverse-mode restore; the event fires only on a
        /// real change.
        /// </summary>
        public ViewModeLifetime ModeLifeTime
        {
            get { return _modeLifetime; }
            private set
            {
                if (_modeLifetime != value)
                {
                    _modeLifetime = value;
                    OnModeLifeTimeChanged();
                }
            }
        }

        protected virtual void OnModeLifeTimeChanged()
        {
            if (ModeLifeTimeChanged != null) ModeLifeTimeChanged(this, EventArgs.Empty);
        }

        #endregion //mode handling
        
        #region loading/layout/missing graphics refresh

        /// <summary>
        /// The order matters. Animations, editing, the editor and icons, scroll, zoom and the
        /// selection rectangle are reset first. The old map's events are unhooked while Map still
        /// reads through the old _mapUI, the old UI is disposed, the new one is stored, and only
        /// then are the new map's events hooked.
        /// </summary>
        public NMMapUI MapUI
        {
            get
            {
                return _mapUI;
            }
            set
            {
                DragAnimation = null;
                GraftAnimation = null;
                StopEditing();
                FreeTmpResource();
                AutoScrollMinSize = new Size(0, 0);
                AutoScrollPosition = new Point(0, 0);
                Zoom = 1.0f;
                Invalidate();
                SelectionRect = Rectangle.Empty;

                if (Map != null)
                {
                    SetMap_UnregisterEvents(Map);
                }

                // The view owns the UI assigned to it and disposes the one it replaces.
                if (_mapUI != null) _mapUI.Dispose();
                _mapUI = value;

                if (Map != null)
                {
                    SetMap_RegisterEvents(Map);
                }

                if (_mapUI != null)
                {
                    // Sizes the scroll area from the new canvas before CenterRoot scrolls to the
                    // root branch.
                    UpdateViewCanvas();
                    _mapUI.GraphicsSelection.SelectionChanged += MapUI_SelectionChanged;
                    _mapUI.EditingTextAreaChanged += MapUI_EditingTextChanged;
                    _mapUI.EditingTextMoved += MapUI_EditingTextMoved;
                    // The UI's fit requests are routed to ZoomToBounds and ScaleToPage.
                    _mapUI.ZoomToFitEvent += delegate { ZoomToBounds(); };
                    _mapUI.ScaleToFitEvent += delegate { ScaleToPage(); };
                    _mapUI.IsPreviewingChanged += MapUI_IsPreviewingChanged;
                    CenterRoot();
                    // For a map marked IsDefault, editing starts at once; StartEditing selects the
                    // root if nothing is selected.
                    if (Map.IsDefault) StartEditing();
                }

                // DocIcons is rebuilt lazily for the new document here, since FreeTmpResource
                // cleared the old icons; both values are null when no map is loaded.
                documentUI.MapUI = MapUI;
                documentUI.DocIcons = DocIcons;

                // Both notifications fire on every assignment, including null.
                OnDocumentChanged(EventArgs.Empty);
                OnSelectionChanged();
            }
        }

        private void MapUI_EditingTextMoved(object sender, EventArgs e)
        {
            SizeupEditingView();
        }

        /// <summary>
        /// Repaints the selected graphics and hides the editor while previewing, showing it again
        /// afterwards.
        /// </summary>
        private void MapUI_IsPreviewingChanged(object sender, EventArgs e)
        {
            Invalidate(MapUI.SelectedGraphics);

            if (editingView != null)
                editingView.Visible = !MapUI.IsPreviewing;
        }

        /// <summary>
        /// Repaints what was deselected and what is now selected. Graphics still selected are
        /// removed from the previous list, and selected graphics without a branch are invalidated
        /// directly by their drawing bounds. The new selection is then saved, scrolled into view
        /// unless previewing, and during a presentation the whole view is repainted.
        /// </summary>
        private void MapUI_SelectionChanged(object sender, GenericEventArgs<ICollection<NMGraphic>> e)
        {
            if (_previousSelection != null && _previousSelection.Count > 0)
            {
                foreach (var g in e.Value)
                {
                    if (g.Branch == null)
                    {
                        Invalidate(ToControl(Rectangle.Ceiling(g.DrawingBounds())));
                    }
                    if (_previousSelection.Contains(g))
                    {
                        _previousSelection.Remove(g);
                    }
                }
                Invalidate(GetGraphics2Invalidate(_previousSelection));
            }
            // A copy, so the removals above never touch the collection passed in the event.
            _previousSelection = new List<NMGraphic>(e.Value);
            Invalidate(GetGraphics2Invalidate(e.Value));
            if (!PreviewMode) ScrollSelectionToVisible();
            if (CurrentPresentationNode != null)
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Returns the given graphics plus every graphic that AllGraphics(false, true, false)
        /// returns for each one's branch; the Set keeps each graphic once.
        /// </summary>
        private Set<NMGraphic> GetGraphics2Invalidate(ICollection<NMGraphic> graphics)
        {
            var result = new Set<NMGraphic>(graphics);
            foreach (var g in graphics)
            {
                if (g.Branch != null)
                {
                    var branches = g.Branch.AllGraphics(false, true, false);
                    foreach (var b in branches)
                    {
                        result.Add(b);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Leaves presentation mode, then wraps the map in a new NMMapUI, so assigning even the
        /// same map rebuilds the UI; null clears the view.
        /// </summary>
        public NMMap Map
        {
            get
            {
                return MapUI == null ? null : MapUI.Map;
            }
            set
            {
                PresentationMode = false;
                MapUI = value == null ? null : new NMMapUI(value);
            }
        }

        /// <summary>
        /// Register and unregister subscribe and remove the same six handlers and must stay paired
        /// so handlers never pile up across maps; null is ignored.
        /// </summary>
        private void SetMap_RegisterEvents(NMMap map)
        {
            if (map == null) return;
            map.InvalidateArea += AreaInvalidated;
            map.ZoomAmountChanged += Map_ZoomScaleChanged;
            map.ScaleAmountChanged += Map_ZoomScaleChanged;
            map.CanvasSizeChanged += Map_CanvasSizeChanged;
            map.MapCanvasTranslated += map_MapCanvasTranslated;
            map.ChildrenHiddenChanged += map_ChildrenHiddenChanged;
        }

        private void SetMap_UnregisterEvents(NMMap map)
        {
            if (map == null) return;
            map.InvalidateArea -= AreaInvalidated;
            map.ZoomAmountChanged -= Map_ZoomScaleChanged;
            map.ScaleAmountChanged -= Map_ZoomScaleChanged;
            map.CanvasSizeChanged -= Map_CanvasSizeChanged;
            map.MapCanvasTranslated -= map_MapCanvasTranslated;
            map.ChildrenHiddenChanged -= map_ChildrenHiddenChanged;
        }

        /// <summary>
        /// In presentation mode, repaints the whole view only if the changed branch is the current
        /// presentation node or a descendant of it, found by walking up Parent until a match or
        /// null.
        /// </summary>
        private void map_ChildrenHiddenChanged(object sender, GenericEventArgs<NMMapBranch> e)
        {
            if (PresentationMode && CurrentPresentationNode!=null)
            {
                var tmp = e.Value;
                while (tmp != null)
                {
                    if (tmp == CurrentPresentationNode)
                        break;
                    tmp = tmp.Parent; 
                }
                if (tmp != null)
                    Invalidate();
            }
        }

        private void Map_CanvasSizeChanged(object sender, GenericOldNewValueEventArgs<SizeF> e)
        {
            UpdateViewCanvas();
        }

        /// <summary>
        /// Recenters on the current center shifted by the translation amount.
        /// </summary>
        void map_MapCanvasTranslated(object sender, GenericEventArgs<SizeF> e)
        {
            UpdateViewCanvas(GetCenter() + e.Value);
        }

        private void Map_ZoomScaleChanged(object sender, GenericRoutedOldNewValueEventArgs<float> e)
        {
            UpdateMapCanvas();
        }

        /// <summary>
        /// Adds a 6-unit margin on every side of the reported area before converting it to control
        /// coordinates.
        /// </summary>
        void AreaInvalidated(object sender, GenericRoutedEventArgs<RectangleF> e)
        {
            var r = e.Value;
            r.Inflate(6, 6);
            Invalidate(ToControl(r));
        }

        #endregion //loading/layout/missing graphics refresh

        protected virtual void OnDocumentChanged(EventArgs e)
        {
            if (DocumentChanged != null)
                DocumentChanged(this, e);
            if (SomeMapChanged != null)
                SomeMapChanged(this);
        }
      
        /// <summary>
        /// Scrolls to the center of the root branch bounds, rounded out to whole units; bounds (10,
        /// 20, 100.5, 50.2) become (10, 20, 101, 51) and the center is (60, 45) by integer
        /// division.
        /// </summary>
        public void CenterRoot()
        {
            if (Map == null) return;
            Rectangle rootBounds = Rectangle.Ceiling(Map.Root.BranchBounds);

            var center = new Point(rootBounds.X + rootBounds.Width / 2, rootBounds.Y + rootBounds.Height / 2);
            Center(center);
        }

        #region painting

        /// <summary>
        /// Disposes and nulls the icons and the editor; DocIcons and EditingTextView recreate them
        /// on next use.
        /// </summary>
        private void FreeTmpResource()
        {
            if (icons != null) icons.Dispose();
            icons = null;
            if (editingView != null) editingView.Dispose();
            editingView = null;
        }

        /// <summary>
        /// Created on first access for the current map's document; null while no map is loaded.
        /// </summary>
        private DocumentIcons DocIcons
        {
            get
            {
                if (icons == null && Map != null)
                    icons = new DocumentIcons(Map.Document);
                return icons;
            }
        }

        public bool SkipText
        {
            get
            {
                return skipText;
            }
            set
            {
                skipText = value;
            }
        }

        #endregion //painting

        #region canvas/zapoom
      
        /// <summary>
        /// With no map, resets zoom and scroll size and returns; otherwise the map recomputes its
        /// canvas before the view resizes to it.
        /// </summary>
        public void UpdateMapCanvas()
        {
            if (Map == null)
            {
                Zoom = 1;
                AutoScrollMinSize = new Size();
                return;
            }

            Map.UpdateCanvas();
            UpdateViewCanvas();
        }

        public void UpdateViewCanvas()
        {
            UpdateViewCanvas(GetCenter());
        }

        /// <summary>
        /// Requires a loaded map, since Map.CanvasSize is read without a check.
        /// </summary>
        private void UpdateViewCanvas(PointF center)
        {
            AutoScrollMinSize = Size.Ceiling(Map.CanvasSize);
            UpdateZoom();
            Center(center);
        }

        public void ScaleToPage()
        {
            // Fits the map onto a single page, one across and one down.
            Map.FitToPages(1, 1);
            UpdateViewCanvas();
        }

        /// <summary>
        /// Zooms so the target fits, then scrolls to its top-left corner with negative coordinates
        /// clamped to 0.
        /// </summary>
        public void ZoomAndScrollToRectangle(RectangleF target)
        {
            MapZoom = GetZoomValueForSize(target.Size);

            PointF scrollPoint = new PointF(Math.Max(target.X, 0), Math.Max(0, target.Y));
            AutoScrollPosition = scrollPoint;
        }

        /// <summary>
        /// Divides the visible size in page units by the target size on each axis and takes the
        /// smaller ratio so both axes fit, then divides by MapScale because the map scale also
        /// magnifies. Example: visible 800x600, target 400x400 gives 2 and 1.5, so 1.5; at MapScale
        /// 1.5 the result is 1.0.
        /// </summary>
        public float GetZoomValueForSize(SizeF size)
        {
            Size currentSize = GetVisibleSizeDeviceIndependent();

            float zoomValue = ((float)currentSize.Width) / size.Width;
            float altZoom = ((float)currentSize.Height) / size.Height;

            float newScale = (Math.Min(zoomValue, altZoom)) / this.MapScale;

            return newScale;
        }

        /// <summary>
        /// Converts the display size from pixels to the view's page unit using the screen DPI: 300
        /// per inch for Document, 25.4 for Millimeter, 72 for Point. At 96 DPI a 960-pixel width is
        /// 720 points. Units without a case, such as Pixel, are returned unchanged, and World
        /// throws.
        /// </summary>
        private Size GetVisibleSizeDeviceIndependent()
        {
            Size result = DisplayRectangle.Size;
            SizeF dpi = DpiConverter.ScreenDPI;
            switch (this.PageUnit)
            {
                case GraphicsUnit.Document:
                    result = Size.Round(new SizeF(result.Width * 300 / dpi.Width, result.Height * 300 / dpi.Height));
                    break;
                case GraphicsUnit.Inch:
                    result = Size.Round(new SizeF(result.Width / dpi.Width, result.Height / dpi.Height));
                    break;
                case GraphicsUnit.Millimeter:
                    result = Size.Round(new SizeF(result.Width * 25.4f / dpi.Width, result.Height * 25.4f / dpi.Height));
                    break;
                case GraphicsUnit.Point:
                    result = Size.Round(new SizeF(result.Width * 72 / dpi.Width, result.Height * 72 / dpi.Height));
                    break;
                case GraphicsUnit.World:
                    throw new NotSupportedException();
            }
            return result;
        }

        /// <summary>
        /// In page view, fits the whole scroll area instead of the drawn graphics' bounds.
        /// </summary>
        public void ZoomToBounds()
        {
            if (Map == null) return;
            if (PageView)
            {
                MapZoom = GetZoomValueForSize(AutoScrollMinSize);
                return;
            }

            RectangleF boundsRect = Map.GetDrawingBoundsForAllGraphics();

            ZoomAndScrollToRectangle(boundsRect);
        }

        /// <summary>
        /// Pads by 1 unit in map coordinates and 2 pixels in control coordinates so the outline is
        /// fully repainted; an empty rectangle invalidates nothing.
        /// </summary>
        private void InvalidateZoomArea()
        {
            RectangleF r = _zoomAreaRectangle;
            r.Inflate(1, 1);

            Rectangle rc = ToControl(r);
            rc.Inflate(2, 2);

            if (_zoomAreaRectangle != Rectangle.Empty)
            {
                Invalidate(rc);
            }
        }

        /// <summary>
        /// Stored on the map as a percentage; the getter returns a fraction and treats a
        /// non-positive value as 100%. The setter takes a fraction and clamps it to 0.2–5.0, so 7
        /// becomes 500%, and does nothing without a map.
        /// </summary>
        public float MapScale
        {
            get
            {
                if (Map == null) return 1;
                float scale = Map.ScaleAmount;
                if (scale <= 0)
                    scale = 1;
                return scale / 100;
            }
            set
            {
                value *= 100;
                if (value < 20)
                    value = 20;
                if (value > 500)
                    value = 500;

                if (Map != null) Map.ScaleAmount = value;
            }
        }

        /// <summary>
        /// Same percentage rules as MapScale, applied to the map's ZoomAmount.
        /// </summary>
        public float MapZoom
        {
            get
            {
                if (Map == null) return 1;
                float zoom = Map.ZoomAmount / 100;
                if (zoom <= 0)
                    zoom = 1;
                return zoom;
            }
            set
            {
                value *= 100;
                if (value < 20)
                    value = 20;
                if (value > 500)
                    value = 500;

                if (Map != null) Map.ZoomAmount = value;
            }
        }

        #endregion //scollling/zoom

        #region editing text

        /// <summary>
        /// Built on first use by EditingTextView and disposed by FreeTmpResource.
        /// </summary>
        private BranchTextEditor editingView;

        public event EventHandler IsEditingChanged;

        public bool IsEditing
        {
            get { return MapUI != null && MapUI.EditingTextArea != null; }
        }

        public NMTextArea EditingText
        {
               get { return MapUI == null ? null : MapUI.EditingTextArea; }
        }

        /// <summary>
        /// Built on first use: mirrors RapidFire in both directions, turns off both scroll bars,
        /// copies the zoom limits and current zoom, starts hidden in preview mode, and clears the
        /// editor's own undo and redo shortcuts.
        /// </summary>
        public BranchTextEditor EditingTextView
        {
            get
            {
                if (editingView == null)
                {
                    editingView = new BranchTextEditor(this);
                    editingView.RapidFire = RapidFire;
                    editingView.RapidFireChanged += editingView_RapidFireChanged;
                    editingView.HorizontalScrollBarPolicy = ScrollBarPolicy.AlwaysOff;
                    editingView.VerticalScrollBarPolicy = ScrollBarPolicy.AlwaysOff;
                    editingView.DocumentContentChanged += HEditingTextChanged;
                    editingView.EditingStopped += editingView_EditingStopped;
                    editingView.SelectionOffsetChanged += editingView_SelectionOffsetChanged;
                    editingView.BorderStyle = BorderStyle.FixedSingle;
                    editingView.MinZoom = MinZoom;
                    editingView.MaxZoom = MaxZoom;
                    editingView.Zoom = Zoom;
                    editingView.Visible = !PreviewMode;

                    editingView.Shortcut.KeyUndo = Keys.None;
                    editingView.Shortcut.KeyRedo = Keys.None;
                }
                return editingView;
            }
        }

        private void editingView_SelectionOffsetChanged(object sender, ChangedEventArgs<Range> e)
        {
            if (editingView != null && IsEditing)
            {
                var map = Map;
            }
        }

        /// <summary>
        /// Applies a selection only while this view is editing the given map; the length is leading
        /// minus anchor, so it is negative when leading lies before anchor.
        /// </summary>
        private void NMRuntime_SetTextSelection(NMMap map, int anchor, int leading)
        {
            if ((Map == null) || (!IsEditing) || (editingView == null)) return;

            if (map != Map) return;

            editingView.Select(anchor, leading - anchor);
        }

        #region stop

        /// <summary>
        /// Writes RapidFire only when it differs, so the two-way mirroring does not keep
        /// reassigning it.
        /// </summary>
        void editingView_RapidFireChanged(object sender, GenericEventArgs<bool> e)
        {
            if (e.Value != RapidFire) RapidFire = e.Value;
        }

        /// <summary>
        /// Nothing to do without an editor. Without a UI the editor is just detached; otherwise the
        /// editing area is cleared and MapUI_EditingTextChanged detaches the editor when the UI
        /// reports the change.
        /// </summary>
        public void StopEditing()
        {
            if (editingView == null) return;
            if (MapUI == null)
            {
                editingView.Parent = null;
                return;
            }
            MapUI.EditingTextArea = null;
        }

        private void editingView_EditingStopped(object sender, EventArgs e)
        {
            StopEditing();
        }

        #endregion //stop

        /// <summary>
        /// Undo count of the edited text when editing began; CancelEditing undoes back to it.
        /// </summary>
        private int _undoCountBeforeTextEditing;

        /// <summary>
        /// Undoes every action added since editing began, one at a time: a baseline of 3 with 5
        /// undos now performs two undos. Then ends editing.
        /// </summary>
        public void CancelEditing()
        {
            if (editingView != null && MapUI.EditingTextArea != null)
            {
                UndoManager undoManager = editingView.Document.UndoSource.UndoManager;
                while (_undoCountBeforeTextEditing < undoManager.Undos.Count) undoManager.Undo();
            }
            StopEditing();
        }

        #region start

        /// <summary>
        /// Selects the root when nothing is selected and requires exactly one selected graphic; a
        /// text area is edited directly, anything else through its branch's enclosed text area.
        /// </summary>
        public void StartEditing()
        {
            if (Map == null) return;

            IList<NMGraphic> selection = MapUI.SelectedGraphics;
            if (selection == null || selection.Count == 0)
            {
                Select(Map.Root);
                selection = MapUI.SelectedGraphics;
            }
            if (selection.Count != 1) return;

            NMGraphic s = selection[0];

            MapUI.EditingTextArea = (s is NMTextArea) ? ((NMTextArea)s) : s.Branch.EnclosedTextArea;
        }

        /// <summary>
        /// A null text ends editing instead of starting it.
        /// </summary>
        public void StartEditing(NMTextArea text)
        {
            if (text == null)
            {
                StopEditing();
                return;
            }
            MapUI.EditingTextArea = text;
        }

        /// <summary>
        /// On null, ends and detaches the editor. On a new text, records the undo baseline, loads
        /// the document, allows rapid fire only for the branch's own enclosed text, attaches the
        /// editor, scrolls and sizes it, selects all and focuses it. IsEditingChanged is raised
        /// either way.
        /// </summary>
        private void MapUI_EditingTextChanged(object sender, EventArgs e)
        {
            NMTextArea newText = MapUI != null ? MapUI.EditingTextArea : null;
            if (newText == null)
            {
                if (editingView != null)
                {
                    editingView.StopEditing();
                   editingView.Parent = null;
                }
            }
            else
            {
                _undoCountBeforeTextEditing = newText.Text.UndoProvider.UndoManager.Undos.Count;

                // The first access creates the editor, so the field used on the following lines is
                // non-null.
                EditingTextView.Document = MapUI.EditingTextArea.Text.Text;
                EditingTextView.AllowRapidFire = newText == newText.Branch.EnclosedTextArea;
                editingView.Parent = this;
                ScrollToVisible(ToClient(editingView.Bounds));
                SizeupEditingView();
                editingView.SelectAll();
                editingView.Focus();
                EditingTextView.TargetBranch = newText.Branch;
            }
            if (IsEditingChanged != null)
                IsEditingChanged(this, EventArgs.Empty);
        }

        #endregion //start

        #endregion //editing

        #region drag

        private bool _rapidFire;

        private EventHandler<GenericEventArgs<bool>> rapidFireChanged;

        private AnimationCollection animations;
        private Animation dragAnimation;
        private NMGraphic lastDragTarget;
        private RectangleF lastDropRect;
        private int dragEntered;
        private int dragFeedback;
        private UndoManagerGroup dragGroup;

        #endregion //drag

        #region auto scroll

        /// <summary>
        /// A Windows Forms timer, so its ticks run on the UI thread.
        /// </summary>
        private Timer autoScroll;

        private PointF clientMouseDown;
        private PointF clientMouseLast;

        NMGraphic mouseDownGraphic;

        private EventHandler selectionChanged;

        private MouseDownAction _mouseDownAction;
        private UndoManagerGroup _mouseDownUndoGroup;
        private Dictionary<NMGraphic,NMGraphic> rubberBandSelectableGraphicsTmp;

        private List<NSnapLine> snapLines;

        // x and y positions the selection should snap to
        private float xSnapTo;
        private float ySnapTo;

        private NMKnob mouseDownKnob;

        private ICollection<NMGraphic> selection0;

        private bool isMoving;
        /// <summary>
        /// Starts as an empty rectangle.
        /// </summary>
        private RectangleF rubbberBand = Rectangle.Empty;

        private List<RectangleF> snapLinesBranchBoundaries;

        private NMEnclosedGraphic draggedGraphic;
        private MouseDownInfo mouseDownInfo;

        private NMMapBranch.ClickCallbacks _rightEndGraphicClickCallbackObject;

        private EventHandler<GenericEventArgs<NMMapBranch>> branchNotesClicked;
        private EventHandler<GenericEventArgs<NMMapBranch>> screenwritingTextIndicatorClicked;
        private EventHandler<GenericEventArgs<NMGraphic>> graphicDoubleClicked;

        private BranchHideSymbolAnimation _branchHideSymbolAnimation;
        private GraftingAnimation graftAnimation;

        private EventHandler<NovaViewContextMenuEventArgs> contextMenuEvent;

        #endregion //auto scroll

        #region presentation mode
        /// <summary>
        /// Starts false; the Map setter turns presentation off through PresentationMode before
        /// loading a new map.
        /// </summary>
        public bool _presentationMode = false;
        private bool wasPageMode = false;

        private NMMapBranch _currentPresentationNode;
      
        #endregion //presentation mode
    }
}
