#region Imports

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Media;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.Data.Graphics;
using MineTro.GUI.Printing;
using MineTro.Utils;
using MineTro.Utils.Logging;
using PowerGui;
using PowerGui.Controls;
using PowerGui.Text;

#endregion

using MineTro.Data.Utils;
using NMImage = MineTro.Data.Graphics.NMImage;

namespace MineTro.GUI {
    /// <summary>
    /// GDI+ based control that draws and interacts the visual presentation of some NMMap content.
    /// </summary>
    public partial class NovaView : ScrollView, IEditTarget {
        #region NovaView.Mode

        public enum PasteMode
        {
            Object,
            Text,
            Graphic
        }
        #endregion

        #region Command stuff

        /// <summary>
        /// Copies selected branche(s)
        /// </summary>
        public void Copy() {
            ICollection<NMGraphic> selectedGraphics = GetSelectedGraphics();
            if(selectedGraphics == null || selectedGraphics.Count != 1) return;
            NMGraphic selected = null;
            foreach(NMGraphic gr in selectedGraphics) {
                selected = gr;
            }
            IDataObject ido = new DataObject();
            if(selected.Branch.AttachedGraphics.Contains(selected)) {
                ido.SetData(NMDataTypes.XmlGraphic, selected.XmlCopy());
            } else {
                ido.SetData(NMDataTypes.XmlMapBranch, selected.Branch.XmlCopy());
                Data.TX_INCL flags = Data.TX_INCL.BR_TEXT |
                    Data.TX_INCL.ATTACHED_GR_TEXT;
                PowerGui.Text.Document doc =
                    selected.Branch.ToTextDocument(new TextExportOption(flags));
                PowerGui.Text.DocExchange.GetData(ido, doc);
            }
            Clipboard.SetDataObject(ido);
        }

        /// <summary>
        /// Posts info from the clipboard into the state.
        /// </summary>
        public void Paste() {
            Paste(PasteMode.Object);
        }

        public void Paste(PasteMode pm) {
            if (Map == null) return;
            IDataObject ido = Clipboard.GetDataObject();
            if (ido == null) return;
            using (Map.UndoManager.BeginGroup(MsgStr.PasteBranch)) {
                switch (pm) {
                    case PasteMode.Object:
                        if (!TryPasteBranch(ido)) {
                            if (!TryPasteGraphic(ido)) {
                                if (!TryPasteImage(ido, true)) {
                                    if (!TryPastePlainText(ido, true)) {
                                        TryPasteDocument(ido, true);
                                    }
                                }
                            }
                        }
                        break;

                    case PasteMode.Text:
                        if (!IsEditing) return;
                        if (ido.GetDataPresent(DataFormats.Text)) {
                            editingView.ReplaceSelection((string)
                                                         ido.GetData(DataFormats.Text));
                        }
                        break;

                    case PasteMode.Graphic:
                        if (!TryPasteDocument(ido, false)) {
                            if (!TryPasteGraphic(ido)) {
                                if (!TryPasteImage(ido, false)) {
                                    if (!TryPasteBranch(ido)) {
                                        TryPastePlainText(ido, false);
                                    }
                                }
                            }
                        }
                        break;
                }
            } // end using Undo group
        }

        private bool TryPasteBranch(IDataObject ido) {
            if (ido.GetDataPresent(NMDataTypes.XmlMapBranch)) {
                string data = (string)ido.GetData(NMDataTypes.XmlMapBranch);
                NMMapBranch branch = NMMapBranch.FromXmlCopy(data);
                if (branch != null) {
                    List<NMGraphic> selectGraphics = new List<NMGraphic>();
                    foreach (NMMapBranch selBranch in MapUI.BranchesWithSelection) {
                        branch = branch.Clone();
                        selBranch.Children.Add(branch);
                        branch.UpdateThemeStyleAndMatchAgainstPreviousStyle();
                        selBranch.Map.LayoutEngine.PlaceNewBranch(branch);
                        selectGraphics.Add(branch.MainGraphic);
                    }
                    MapUI.GraphicsSelection.SelectExclusive(selectGraphics);
                }
                return true;
            }
            return false;
        }

        private bool TryPasteGraphic(IDataObject ido) {
            if (ido.GetDataPresent(NMDataTypes.XmlGraphic)) {
                string data = (string)ido.GetData(NMDataTypes.XmlGraphic);
                NMGraphic graphic = NMGraphic.FromXmlCopy(data);
                List<NMGraphic> selectGraphics = new List<NMGraphic>();
                foreach (NMMapBranch selBranch in MapUI.BranchesWithSelection) {
                    graphic = graphic.Clone();
                    // Offset by 20 right 20 up
                    graphic.Location = selBranch.BranchLocation +
                                       new SizeF(20, -(graphic.Size.Height) - 20);
                    selBranch.AttachedGraphics.Add(graphic);
                    selectGraphics.Add(graphic);
                }
                MapUI.GraphicsSelection.SelectExclusive(selectGraphics);
                return true;
            }
            return false;
        }

        private bool TryPasteImage(IDataObject ido, bool asObject) {
            if (ido.GetDataPresent(DataFormats.Bitmap) ||
                ido.GetDataPresent(typeof (Image))) {
                Image img;
                if (ido.GetDataPresent(DataFormats.Bitmap)) {
                    img = (Image)ido.GetData(DataFormats.Bitmap);
                } else {
                    img = (Image)ido.GetData(typeof (Image));
                }
                byte[] bytes = ImageUtil.GetData(img);
                NMMapBranch[] branches = MapUI.BranchesWithSelection;
                if (branches.Length != 1) {
                    SystemSounds.Beep.Play();
                    return false;
                }
                NMMapBranch branch = branches[0];
                if (asObject) {
                    using (branch.UndoManager.BeginGroup(MsgStr.AttachImage)) {
                        NMImage objimg = (NMImage)
                                         branch.CreateLinkedGraphic(
                                             Data.GRAPHIC_CLASS.IMAGE
                                             , new RectangleF(
                                                   new PointF(),
                                                   ImageUtil.GetPointSize(img))
                                             , bytes);
                    }
                } else {
                    using (UndoManagerGroup mg =
                           branch.UndoManager.BeginGroup(MsgStr.Paste)) {
                        NMImage encImg = new NMImage();
                        encImg.Image = img;
                        encImg.Size = ImageUtil.GetPointSize(img);
                        branch.EnclosedImage = encImg;
                    }
                }
                return true;
            }
            return false;
        }

        private bool TryPastePlainText(IDataObject ido, bool asObject) {
            if (DocExchange.IsPlainText(ido)) {
                NMMapBranch[] branches = MapUI.BranchesWithSelection;
                if (branches.Length != 1) {
                    SystemSounds.Beep.Play();
                    return false;
                }
                NMMapBranch branch = branches[0];
                string text = DocExchange.GetPlainText(ido);
                if (asObject) {
                    using (Map.UndoManager.BeginGroup(MsgStr.Paste)) {
                        this.MapUI.CreateDefaultChildrenAndSelectNewBranches();
                        NMMapBranch newBranch = this.MapUI.SelectedBranches[0];
                        newBranch.EnclosedTextArea.Text.String = text;
                        newBranch.MakeNaturalSize(); // retain the size of the enc img
                    }
                } else {
                    using (Map.UndoManager.BeginGroup(MsgStr.AttachText)) {
                        RectangleF rect = new RectangleF(branch.BranchBounds.Location,
                                                         new SizeF(150, 75));
                        // hmm... this may be too eager, but it is not offensively off
                        rect.Location = new PointF(rect.Location.X + 20, rect.Location.Y - 20);
                        NMTextArea textarea =
                            (NMTextArea)branch.CreateLinkedGraphic
                                (Data.GRAPHIC_CLASS.TEXT, rect, null);
                        textarea.Text.String = text;
                        textarea.Size = textarea.RequiredSize(99999);
                        Map.ShowAttachedGraphics = true;
                        Select(textarea);
                    }
                }
                return true;
            }
            return false;
        }

        private bool TryPasteDocument(IDataObject ido, bool asObject) {
            if (DocExchange.IsDocument(ido)) {
                NMMapBranch[] branches = MapUI.SelectedBranches;
                if (branches.Length != 1) {
                    SystemSounds.Beep.Play();
                    return false;
                }
                NMMapBranch branch = branches[0];
                PowerGui.Text.Document doc = DocExchange.GetDocument(null, null, ido);
                if (asObject) {
                    using (Map.UndoManager.BeginGroup(MsgStr.Paste)) {
                        this.MapUI.CreateDefaultChildrenAndSelectNewBranches();
                        NMMapBranch newBranch = this.MapUI.SelectedBranches[0];
                        newBranch.EnclosedTextArea.Text.SetText(doc);
                        newBranch.MakeNaturalSize(); // retain the size of the enc img
                    }
                } else {
                    using (Map.UndoManager.BeginGroup(MsgStr.AttachText)) {
                        RectangleF rect = new RectangleF(branch.BranchBounds.Location,
                                                         new SizeF(150, 75));
                        // hmm... this may be too eager, but it is not offensively off
                        rect.Location = new PointF(rect.Location.X + 20, rect.Location.Y - 20);
                        NMTextArea textarea =
                            (NMTextArea)branch.CreateLinkedGraphic
                                (Data.GRAPHIC_CLASS.TEXT, rect, null);
                        textarea.Text.SetText(doc);
                        textarea.Size = textarea.RequiredSize(99999);
                        Map.ShowAttachedGraphics = true;
                        Select(textarea);
                    }
                }
                return true;
            }
            return false;
        }

        public bool CanCopy() {
            if (MapUI == null || MapUI.GraphicsSelection.Count != 1) return false;
            return true;
        }

        public bool CanPaste(PasteMode pm) {
            if (Map == null) return false;
            try {
                switch (pm) {
                    case PasteMode.Object:
                        if ((Clipboard.ContainsData(NMDataTypes.XmlGraphic)
                            || Clipboard.ContainsData(NMDataTypes.XmlMapBranch))
                            && MapUI.HasGraphicSelection) return true;
                        if (MapUI.SelectedBranches.Length == 1
                            && (Clipboard.ContainsData(DataFormats.Bitmap)
                                || Clipboard.ContainsImage()
                                || DocExchange.IsDocument(Clipboard.GetDataObject())))
                        {
                            return true;
                        }
                        break;

                    case PasteMode.Graphic:
                        if (MapUI.SelectedBranches.Length == 1
                            && (Clipboard.ContainsData(DataFormats.Bitmap)
                                || Clipboard.ContainsImage()
                                || DocExchange.IsDocument(Clipboard.GetDataObject())))
                        {
                            return true;
                        }
                        break;

                    case PasteMode.Text:
                        return IsEditing && Clipboard.ContainsData(DataFormats.Text);
                }
                return false;
            } catch (ExternalException ex) {
                Logger.Shared.Log(LogSeverity.Error, ex);
                return false;
            }
        }

        public void Undo() {
            if (Map != null)
                Map.UndoManager.Undo();
        }

        public void Redo() {
            if (Map != null)
                Map.UndoManager.Redo();
        }

        /// <summary>
        /// Nudges the selected graphics in the direction by dx, dy.
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        public void Nudge(float dx, float dy) {
            IList<NMGraphic> selection = MapUI.SelectedGraphics;
            if (selection == null || selection.Count == 0) return;
            if (selection.Count == 1) {
                foreach (NMGraphic gr in selection) {
                    // should only execute once
                    gr.Location = gr.Location + new SizeF(dx, dy);
                }
            } else {
                SystemSounds.Beep.Play();
            }
        }

        public void SelectAll() {
            if (Map == null) return;
            MapUI.GraphicsSelection.Select(Map.AllGraphics());
            OnSelectionChanged();
        }

        public void SelectRoot() {
            if (Map == null) return;
            Select(Map.Root);
        }

        void IEditTarget.Delete() {
            DeleteSelection();
        }

        public void DeleteSelection() {
            if (Map == null) return;
            IList<NMGraphic> gl = this.MapUI.SelectedGraphics;
            if (gl == null || gl.Count == 0) return;
            StopEditing();
            using (Map.UndoManager.BeginGroup(MsgStr.Delete)) {
                this.MapUI.DeleteSelectedGraphics();
            }
        }

        /// <summary>
        /// Toggles hidden state of current selection
        /// </summary>
        public void ToggleHideChildren() {
            if (Map == null) return;
            foreach (NMMapBranch branch in MapUI.SelectedBranches) {
                branch.ChildrenHidden = !branch.ChildrenHidden;
            }
        }

        public void AddBranch(bool sibling) {
            if (Map == null) return;
            using (UndoManager.BeginGroup(Map, MsgStr.CreateBranches)) {
                StopEditing();
                IList<NMMapBranch> sl = MapUI.SelectedBranches;
                // We are about to create a new branch...
                if (sl == null || sl.Count == 0) {
                    // So select the root, if nothing is selected.
                    Select(Map.Root);
                }
                // ...check that we are not about to create a secondary root
                if (MapUI.SelectedBranches[0] == Map.Root) sibling = false;
                // ... create new branches (depending on the siblings/children variable)
                if (sibling) {
                    MapUI.CreateDefaultSiblingsAndSelectNewBranches();
                } else {
                    MapUI.CreateDefaultChildrenAndSelectNewBranches();
                }
                // Edit the text of the new branches.
                ScrollSelectionToVisible();
                Invalidate();
                StartEditing();
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Create new branches at a certain point
        /// </summary>
        public void AddBranchAtMousePoint() {
            if (Map == null) return;
            using (UndoManager.BeginGroup(Map, MsgStr.CreateBranches)) {
                StopEditing();
                IList<NMMapBranch> sl = MapUI.SelectedBranches;
                // We are about to create a new branch...
                if (sl == null || sl.Count == 0) {
                    // So select the root, if nothing is selected.
                    Select(Map.Root);
                }
                PointF min = ToClient((this).PointToClient(Control.MousePosition));
                NMMapBranch branch;
                if (MapUI.SelectedBranches.Length > 0) {
                    branch = MapUI.SelectedBranches[MapUI.SelectedBranches.Length - 1];
                } else {
                    branch = Map.Root;
                }
                branch.Children.Add(new NMMapBranch(null, null, min));
                ScrollSelectionToVisible();
                Invalidate();
                StartEditing();
                OnSelectionChanged();
            }
        }

        public void AddAndEditHyperlink() {
            if (MapUI.SelectedBranches.Length > 0) {
                NMMapBranch first = MapUI.SelectedBranches[0];
                first.Hyperlinks.Add(new NMHyperlink());
                using (HyperlinkSettingsDialog dialog = new HyperlinkSettingsDialog()) {
                    dialog.StartPosition = FormStartPosition.CenterParent;
                    dialog.EditBranch(first, first.Hyperlinks[first.Hyperlinks.Count - 1]);
                }
            }
        }

        #endregion

        #region Util Methods

        protected void InvalidateSnapLines() {
            if (snapLines == null) {
                return;
            }
            foreach (NSnapLine line in snapLines) {
                if (line.Path != null) {
                    Rectangle rect =
                        this.ToControl(Rectangle.Ceiling(line.Path.GetBounds()));
                    rect.Inflate(2, 2);
                    Invalidate(rect);
                }
            }
        }

        public void Invalidate(NMMapBranch branch) {
            if (branch == null) return;
            if (branch.Map != Map) return;
            RectangleF r = branch.DrawingBounds();
            r.Inflate(5, 5);
            Invalidate(ToControl(r));
        }

        public void Invalidate(NMGraphic gr) {
            if (gr == null) return;
            if (gr.Branch != null && gr.Branch.Map != Map) return;
            RectangleF r = gr.DrawingBounds();
            r.Inflate(5, 5);
            Invalidate(ToControl(r));
        }

        public void Invalidate(IEnumerable<NMGraphic> graphics) {
            if (graphics == null) return;
            foreach (NMGraphic gr in graphics) {
                Invalidate(gr);
            }
        }

        public void Invalidate(TempLinkLine tll) {
            if (tll == null) return;
            Invalidate(ToControl(tll.Path.GetBounds()));
        }

        protected override void SetBoundsCore(int x, int y, int width, int height,
                                              BoundsSpecified specified) {
            PointF p = GetCenter();
            base.SetBoundsCore(x, y, width, height, specified);
            Center(p);
        }

        #endregion

        #region Print method support

        public void Print() {
            if (Map == null) return;
            try {
                using (NMPrintDialog pd = new NMPrintDialog(Map)) {
                    pd.PrintDocument();
                }
            } catch (InvalidPrinterException ex) {
                MessageBoxEx.Show
                    (ex.Message, MsgStr.PrintingFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void QuickPrint() {
            if (Map == null) return;
            try {
                using (NMPrintDialog pd = new NMPrintDialog(Map)) {
                    pd.QuickPrintDocument();
                }
            } catch (InvalidPrinterException ex) {
                MessageBoxEx.Show
                    (ex.Message, MsgStr.PrintingFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void PrintPreview() {
            if (Map == null) return;
            try {
                using (NMPrintDialog pd = new NMPrintDialog(Map)) {
                    pd.PreviewDocument();
                }
            } catch (InvalidPrinterException ex) {
                MessageBoxEx.Show
                    (ex.Message, MsgStr.PrintingFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        public bool PreviewMode {
            get {
                if (MapUI != null)
                {
                    return MapUI.IsPreviewing;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion

        #region Drawing and painting

        protected override void OnPrint(PaintEventArgs e)
        {
            Draw(e);
        }
        protected override void OnPaint(PaintEventArgs e) {
            try
            {
                base.OnPaint(e);
                this.Draw(e);
            } catch (OverflowException couldCorruptBitmap) {
                if (couldCorruptBitmap.StackTrace.Contains("System.Drawing.Graphics.DrawPath(")) {
                    Invalidate();
                } else {
                    throw;
                }
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e) {
            base.OnPaintBackground(e);
            SizeF size = ToClient(this.DisplayRectangle).Size;
            if (Map != null)
            Map.MinimumCanvasSize = new SizeF(MapZoom * size.Width + 20,
                                              MapZoom * size.Height + 20);
            if (!PageView) {
                e.Graphics.Clear(Color.White);
            }
            Matrix matrix = e.Graphics.Transform;
            matrix.Multiply(ClientTransform());
            e.Graphics.Transform = matrix;
            matrix.Dispose();
            e.Graphics.PageUnit = PageUnit;
            Rectangle r = e.ClipRectangle;
            r.Inflate(1, 1);
            r.Intersect(DisplayRectangle);
            r = Rectangle.Ceiling(ToClient(r));
            Rectangle syntheticTotalRegion = new Rectangle(new Point(), AutoScrollMinSize);
            r.Intersect(syntheticTotalRegion);
            this.documentUI.SelectedGraphics = this.GetSelectedGraphics();
            PaintEventArgs pe = new PaintEventArgs(e.Graphics, r);
            using (pe)
            {
                this.documentUI.DrawBackground(pe,
                                               BackColor, AutoScrollMinSize);
            }
            if (Map != null && PageView && !PresentationMode) {
                DrawCanvasPage(e);
            }
        }

        private void DrawCanvasPage(PaintEventArgs e) {
            SizeF ps = Map.GetPageSize();
            float s = this.MapScale;
            SizeF sc = new SizeF(ps.Width / s, ps.Height / s);

            // Draw page separator lines ///////
            SizeF mins = (SizeF)AutoScrollMinSize;
            Matrix m = e.Graphics.Transform;
            e.Graphics.ResetTransform();
            using (Pen p = new Pen(SystemColors.AppWorkspace,0)) {
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                for (float i = sc.Width; i <= mins.Width - sc.Width / 2; i += sc.Width) {
                    PointF[] pf = new PointF[] { 
                        new PointF(i, 0), 
                        new PointF(i, mins.Height),
                    };
                    m.TransformPoints(pf);
                    e.Graphics.DrawLine(p, pf[0], pf[1]); 
                }
                for (float i = sc.Height; i <= mins.Height - sc.Height / 2; i += sc.Height) {
                    PointF[] pf = new PointF[] { 
                        new PointF(0, i), 
                        new PointF(mins.Width, i),
                    };
                    m.TransformPoints(pf);
                    e.Graphics.DrawLine(p, pf[0], pf[1]); 
                }
            }
            e.Graphics.Transform = m;
            m.Dispose();
        }

        public virtual void Draw(PaintEventArgs e) {
            NMMap map = this.Map;
            if (map == null) return;
            Rectangle r = e.ClipRectangle;
            r.Inflate(1, 1);
            r.Intersect(DisplayRectangle);
            r = Rectangle.Ceiling(ToClient(r));
            this.documentUI.CurrentDrawFlag = NMMapDrawing.DrawingFlag.Default;
           
            if (PreviewMode) {
                this.documentUI.CurrentDrawFlag &= ~(
                    NMMapDrawing.DrawingFlag.Selection |
                    NMMapDrawing.DrawingFlag.Handles);
            }
            if (!CanSelect) {
                this.documentUI.CurrentDrawFlag &= ~NMMapDrawing.DrawingFlag.Selection;
            }
            NMGraphic[] graphicsWithSelectionHighlight = new NMGraphic[0];
            if (this.CurrentPresentationNode != null && this.MapUI.GraphicsSelection.Count == 0)
            {
                graphicsWithSelectionHighlight = new[] { this.CurrentPresentationNode.MainGraphic } ;
            }
            this.documentUI.HighlightGraphics =graphicsWithSelectionHighlight;
            this.documentUI.Draw(e, r);
            if (CanSelect && NMPreferences.Instance.SnapLines && snapLines != null) {
                foreach (NSnapLine line in snapLines) {
                    line.Draw(e);
                }
            }
                    if (CanSelect && SelectionRect != Rectangle.Empty) {
                        using (Brush transparentBrush = new SolidBrush(Color.FromArgb(25, 153, 0, 150))) {
                            e.Graphics.FillRectangle(transparentBrush, SelectionRect);
                        }
                        using (Pen dot = new Pen(NMPreferences.Instance.KnobColor)) {
                            e.Graphics.DrawRectangle(dot,
                                SelectionRect.X,
                                SelectionRect.Y,
                                SelectionRect.Width,
                                SelectionRect.Height);
                        }
                    }

                    if (Mode == ViewMode.Zoom) {
                        using (Brush transparentBrush = new SolidBrush(Color.FromArgb(25, 153, 0, 150))) {
                            e.Graphics.FillRectangle(transparentBrush, this.ZoomAreaRectangle);
                        }
                        using (Pen dot = new Pen(NMPreferences.Instance.KnobColor)) {
                            e.Graphics.DrawRectangle(dot,
                                this.ZoomAreaRectangle.X,
                                this.ZoomAreaRectangle.Y,
                                this.ZoomAreaRectangle.Width,
                                this.ZoomAreaRectangle.Height);
                        }
                    }
                    Animations.Paint(e.Graphics, r);
        }

        #endregion

        #region Presentation Mode
        public bool PresentationMode
        {
            get { return _presentationMode; }
            set
            {
                if (object.Equals(_presentationMode, value)) return;
                _presentationMode = value;
                if (value)
                {
                    this.PersistMapState();
                    this.MapUI.GraphicsSelection.DeSelectAll();
                }
                else
                {
                    _presentationUndoManager.Clear();
                    this.ReloadMapState();
                }
                CurrentPresentationNode = null;
            }
        }

        private void PersistMapState()
        {
            this.wasPageMode = PageView;
            PageView = false;
        }

        private void ReloadMapState()
        {
            PageView = wasPageMode;
        }

        public NMMapBranch CurrentPresentationNode
        {
            get { return _currentPresentationNode; }
            private set
            {
                if (object.Equals(_currentPresentationNode, value)) return;
                _currentPresentationNode = value;
                if (value!=null && value.IsHidden)
                {
                    this.ShowBranch(value);
                }
                this.GetPresentationCurrentNodeAnimation().CurrentNode = value;
                Invalidate();
            }
        }

        private void ShowBranch(NMMapBranch branch)
        {
            using (UndoManagerGroup undogroup = UndoManager.BeginGroup(this.Map))
            {
                for (NMMapBranch current = branch; current != null; current = current.Parent)
                {
                    current.ChildrenHidden = false;
                }
            }
            this.UpdateMapCanvas();
        }

        public void MoveToNextPresentationNode()
        {
            if (this._presentationUndoManager.CanRedo)
            {
                this._presentationUndoManager.Redo();
            }
            PresentBranch(this.GetNextBranch(this.CurrentPresentationNode));
        }

        public bool CanMovePreviousPresentationMode
        {
            get { return this._presentationUndoManager.CanUndo; }
        }

        public void MovePreviousPresentationNode()
        {
            this._presentationUndoManager.Undo();
        }
        private NMMapBranch GetNextBranch(NMMapBranch branch)
        {
            this.MapUI.GraphicsSelection.DeSelectAll();
            if (branch.Children.Count > 0)
            {
                bool hasChildSubbranches = false;
                foreach (NMMapBranch current in branch.Children)
                {
                    if (current.Level==1 || current.Children.Count > 0)
                    {
                        hasChildSubbranches = true;
                        break;
                    }
                }

                if (hasChildSubbranches)
                {
                    return branch.Children[0];
                }
            }
            if (branch.Parent == null)
            {
                return branch;
            }
            NMMapBranch candidate = branch;
            while (candidate.Parent != null)
            {
                int nextSiblingIndex = candidate.Parent.Children.IndexOf(candidate) + 1;
                if (nextSiblingIndex < candidate.Parent.Children.Count)
                {
                    return candidate.Parent.Children[nextSiblingIndex];
                }
                candidate = candidate.Parent;
            }
            return candidate;
        }
        public void FocusCurrentPresentationNode()
        {
            MapUI.GraphicsSelection.DeSelectAll();
            this.FocusPresentationBranch(CurrentPresentationNode, true);
        }
        private void FocusPresentationBranch(NMMapBranch branch, bool center)
        {
            MapUI.GraphicsSelection.DeSelectAll();
            if (branch == null)
            {
                return;
            }
            if (branch.IsHidden)
            {
                this.ShowBranch(branch);
            }
            RectangleF branchPresentationBounds = GetBranchPresentationBounds(branch);
            float zoomValueForSize = GetZoomValueForSize(branchPresentationBounds.Size);
            zoomValueForSize = Math.Min(zoomValueForSize, Math.Max(1.5f, this.MapZoom));
            this.MapZoom = zoomValueForSize;
            ScrollToVisible(branchPresentationBounds);
            if (center)
            {
                base.Center(branchPresentationBounds.Middle());
            }
        } 
        #endregion
    }
}
