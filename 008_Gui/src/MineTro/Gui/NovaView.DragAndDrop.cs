using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Permissions;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.Data.Graphics;
using MineTro.GUI;
using MineTro.GUI.Text;
using MineTro.Utils;
using Document = PowerGui.Text.Document;
using MineTro.Data.Utils;
using NMImage = MineTro.Data.Graphics.NMImage;
using PowerGui.Controls;
using PowerGui.DragAndDrop;
using PowerGui.Text;

namespace MineTro.GUI
{
    public partial class NovaView : ScrollView, IEditTarget
    {
        public bool RapidFire
        {
            get { return _rapidFire; }
            set
            {
                if (_rapidFire != value)
                {
                    _rapidFire = value;
                    if (editingView != null)
                        editingView.RapidFire = value;
                    if (rapidFireChanged != null)
                    {
                        GenericEventArgs<bool> ev = new GenericEventArgs<bool>(value);
                        rapidFireChanged(this, ev);
                    }
                }
            }
        }

        public event EventHandler<GenericEventArgs<bool>> RapidFireChanged
        {
            add { rapidFireChanged += value; }
            remove { rapidFireChanged -= value; }
        }

        protected override void OnScrolled()
        {
            SuspendMoveChildren();
            try
            {
                base.OnScrolled();
            }
            finally
            {
                ResumeMoveChildren();
            }

            if (editingView != null &&
                MapUI.EditingTextArea != null &&
                !IsMoveChildrenSuspended)
                SizeupEditingView();
        }

        private void SizeupEditingView()
        {
            if (MapUI.EditingTextArea == null)
                return;

            RectangleF textAreaBounds = MapUI.EditingTextArea.Bounds;
            if (editingView.AllowRapidFire && 
                editingView.RapidFire && 
                editingView.IsRapidFiring)
                textAreaBounds.Size = editingView.GetPreferredSize();

            Rectangle newBounds = ToControl(textAreaBounds);

            newBounds.Inflate(editingView.ContentPadding +
                              editingView.GetBorderPadding().Right,
                              editingView.ContentPadding +
                              editingView.GetBorderPadding().Right);
            editingView.Bounds = newBounds;
            editingView.LineWidth = textAreaBounds.Width;
        }

        private void HEditingTextChanged(object sender, EventArgs e)
        {
            if (IsEditing && !PreviewMode)
            {
                ScrollToVisible(ToClient(editingView.Bounds));
            }
        }

        private void UpdateZoom()
        {
            if (Map == null)
                Zoom = 1;

            Zoom = MapScale * MapZoom;
        }

        public override float Zoom
        {
            set
            {
                base.Zoom = value;
                if (editingView != null)
                {
                    editingView.Zoom = Zoom;
                    if (IsEditing)
                        SizeupEditingView();
                }
            }
        }

        public override float MinZoom
        {
            set
            {
                base.MinZoom = value;
                if (editingView != null)
                    editingView.MinZoom = MinZoom;
            }
        }

        public override float MaxZoom
        {
            set
            {
                base.MaxZoom = value;
                if (editingView != null)
                    editingView.MaxZoom = MaxZoom;
            }
        }

        private AnimationCollection Animations
        {
            get
            {
                if (animations == null)
                    animations = new AnimationCollection(this);
                return animations;
            }
        }

        protected Animation DragAnimation
        {
            get { return dragAnimation; }
            set 
            {
                Animations.Remove(dragAnimation);
                dragAnimation = value;
                Animations.Add(dragAnimation);
                if (value == null)
                    lastDragTarget = null;
            }
        }

        private void UpdateDragAnimation(NMGraphic target, RectangleF dropRect)
        {
            if (target == lastDragTarget && 
                dropRect == lastDropRect)
                return;

            lastDragTarget = target;
            lastDropRect = dropRect;

            if (target == null)
            {
                DragAnimation = null;
                return;
            }

            if (dropRect == default(RectangleF))
            {
                DragAnimation = new DragNDropAnimation(
                    target.Branch.MainGraphic.GetGraphicsPath());
                return;
            }

            GraphicsPath relativeLine = new GraphicsPath();
            GraphicsPath branchGP =
                target.Branch.MainGraphic.GetGraphicsPath();
            try
            {
                relativeLine.AddRectangle(dropRect);
                relativeLine.AddPath(branchGP, true);
                relativeLine.AddLine(branchGP.PathPoints[0],
                    dropRect.Location);
            }
            finally
            {
                if (branchGP != null)
                    ((IDisposable)(branchGP)).Dispose();
            }
            DragAnimation = new DragNDropAnimation(relativeLine);
        }

        public override DragDropEffects StartDraging(
            DragDropEffects effect, object value)
        {
            DragingForm.MouseOffset = new Size(8, 8);
            return base.StartDraging(effect, value);
        }

        private void DragAdornment(DragEventArgs drgevent)
        {
            IDataObject data = drgevent.Data;
            Keys keys = ModifierKeys;

            PointF point = ToClient(PointToClient(Control.MousePosition));
            NMGraphic target = Map.GraphicUnderPoint(point, MapUI.SelectedGraphics);
            NMMapBranch targetBranch = target != null ? target.Branch : null;

            ICollection<NMGraphic> graphics = GetSelectedGraphics();
            if (draggedGraphic == null && target != null)
            {
                object obj = data.GetData(NMDataTypes.Adornment);
                if (obj is NMEnclosedGraphic)
                    draggedGraphic = obj as NMEnclosedGraphic;
                else if (obj is NamedImageData)
                {
                    NamedImageData namedData = (NamedImageData)obj;
                    draggedGraphic = targetBranch.CreateAdornment(namedData.Filename, namedData.Data);
                }

                if (draggedGraphic == null)
                {
                    drgevent.Effect = DragDropEffects.None;
                    return;
                }
            }
            else if (draggedGraphic != null)
            {
                NMMapBranch draggedGraphicBranch = draggedGraphic.Graphic.Branch;
                SizeF draggedGraphicSize = draggedGraphic.Graphic.Bounds.Size;

                if (draggedGraphic.IsOutlineNumber && targetBranch != draggedGraphicBranch)
                    return;

                using (UndoManagerGroup undo =
                    Map.UndoManager.BeginGroup(MsgStr.ReOrderAdornmentGraphics))
                {
                    IList<NMEnclosedGraphic> curEncGraphics =
                        draggedGraphicBranch == null ? null :
                                                    draggedGraphicBranch.EnclosedGraphics;

                    if (draggedGraphicBranch == targetBranch && targetBranch != null)
                    {
                        int i = 0;
                        for (int iMax = curEncGraphics.Count; i < iMax; i++)
                        {
                            NMEnclosedGraphic item = curEncGraphics[i];
                            RectangleF r = item.Graphic.Bounds;
                            r.Size = draggedGraphicSize;
                            r.Inflate(2, 0);
                            if (r.X <= point.X && r.Right > point.X)
                            {
                                i++;
                                break;
                            }
                        }

                        i--;
                        if (curEncGraphics.Contains(draggedGraphic))
                        {
                            int oldIndex = curEncGraphics.IndexOf(draggedGraphic);
                            draggedGraphicBranch.EnclosedGraphics.MoveElement(oldIndex, i);
                        }
                        else
                            draggedGraphicBranch.EnclosedGraphics.Add(draggedGraphic);
                    }
                    else
                    {
                        if (curEncGraphics != null && curEncGraphics.Contains(draggedGraphic))
                            draggedGraphicBranch.EnclosedGraphics.Remove(draggedGraphic);
                        if (targetBranch != null)
                            targetBranch.EnclosedGraphics.Add(draggedGraphic);
                    }
                }
            }
        }

        private void GetImageData(DragEventArgs drgevent, 
            out string file, out byte[] data, out Image img)
        {
            IDataObject obj = drgevent.Data;
            file = null;
            data = null;
            img = null;
            if (obj.GetDataPresent(NMDataTypes.NamedImageData))
            {
                NamedImageData namedData = obj.GetData(NMDataTypes.NamedImageData) 
                    as NamedImageData;
                if (namedData == null)
                    return;

                file = namedData.Filename;
                data = namedData.Data;
            }
            else if (obj.GetDataPresent(DataFormats.FileDrop))
            {
                object[]target = obj.GetData(DataFormats.FileDrop)
                    as object[];
                if (target != null && target.Length == 1)
                {
                    file = (string)target[0];
                    data = File.ReadAllBytes(file);
                }
            }
            else if (obj.GetDataPresent(NMDataTypes.ImageData))
            {
                data = obj.GetData(NMDataTypes.ImageData) as byte[];
            }
            else if (obj.GetDataPresent(DataFormats.Bitmap))
            {
                Bitmap bitmap = obj.GetData(DataFormats.Bitmap) as Bitmap;
                data = ImageUtil.GetData(bitmap);
            }

            if (data == null)
                return;

            img = ImageUtil.GetImage(data);
        }

        private Size DropImageSize(Image img)
        {
            Size size = Size.Round(ImageUtil.GetPointSize(img));
            int x = size.Width;
            int y = size.Height;

            if (x > 120 || y > 120)
            {
                int max = x > y ? x : y;
                x = (x * 120 + 60) / max;
                y = (y * 120 + 60) / max;
            }
            return new Size(x, y);
        }


        private void DropImage(DragEventArgs drgevent, NMGraphic target)
        {
            if (target == null)
                return;

            NMMapBranch branch = target.Branch;

            if (branch == null)
                return;

            if (drgevent.Effect != DragDropEffects.Copy)
                return;

            // Sanity check, make sure the graphic under the drop
            // position is still the same as the initial target.
            PointF point = ToClient(PointToClient(Control.MousePosition));
            NMGraphic dropTarget = Map.GraphicUnderPoint(point, MapUI.SelectedGraphics);
            
            string filename = null;
            byte[] data = null;
            Image img = null;

            GetImageData(drgevent, out filename, out data, out img);
            if (img == null)
                return;

            // Size Hint
            Size size = DropImageSize(img);

            if (target != null && target == dropTarget)
            {
                NMImage image = new NMImage();
                image.Image = img;
                image.Size = size;
                branch.EnclosedImage = image;
            }
            else
            {
                PointF p = ToClient(PointToClient(Control.MousePosition));
                RectangleF rect = new RectangleF(p, new SizeF());
                rect.Inflate(size.Width/2, size.Height/2);
                NMImage child = (NMImage)branch.CreateLinkedGraphic(
                    Data.GRAPHIC_CLASS.IMAGE, rect, data);
                Select(new NMGraphic[] { child });
            }
        }

        private void DropFile(DragEventArgs drgevent, NMGraphic target, string filename)
        {
            if (target == null || filename == null)
                return;

            NMMapBranch branch = target.Branch;

            if (branch == null)
                return;

            BeginInvoke((NoParameterDelegate)delegate
            {
                NMHyperlinkLinkType type = NMHyperlinkLinkType.File;
                if (Path.GetExtension(filename).ToLower() == ".nmind")
                    type = NMHyperlinkLinkType.MineTroDocumentFile;

                switch (type)
                {
                    case NMHyperlinkLinkType.File:
                        branch.CreateHyperlinkFile(filename);
                        break;

                    case NMHyperlinkLinkType.MineTroDocumentFile:
                        branch.CreateHyperlinkMineTroDocument(filename, null);
                        break;

                    default:
                        break;
                }
                using (HyperlinkSettingsDialog hlDlg = new HyperlinkSettingsDialog())
                    hlDlg.EditBranch(branch);
            });
        }

        private void DropTextDocument(DragEventArgs drgevent, NMGraphic target, Document doc)
        {
            if (target == null || doc == null)
                return;

            NMMapBranch branch = target.Branch;

            if (branch == null)
                return;

            if (drgevent.Effect != DragDropEffects.Copy)
                return;

            DocumentUI docUI = new DocumentUI(
                DocumentUI.GetSource(this));
            docUI.LineWidth = 200;

            docUI.Document = doc;
            if (drgevent.Effect != DragDropEffects.Copy)
                return;

            NMTextArea child = (NMTextArea)branch.CreateLinkedGraphic(
                Data.GRAPHIC_CLASS.TEXT,
                new RectangleF(ToClient(PointToClient(Control.MousePosition)), docUI.DocumentPreferredSize),
                null);
            child.Text.Text.Replace(0, child.Text.Text.Length, doc);

            // Resize the text accordingly.
            child.Size = child.RequiredSize(99999);
            MapUI.GraphicsSelection.SelectExclusive(new NMGraphic[] { child });
        }

        private void DropLink(DragEventArgs drgevent, NMGraphic target, string url)
        {
            if (target == null || url == null)
                return;

            NMMapBranch branch = target.Branch;

            if (branch == null)
                return;

            BeginInvoke((NoParameterDelegate)delegate
            {
                NMHyperlinkLinkType type = NMHyperlinkLinkType.Url;
                if (Path.GetExtension(url).ToLower() == ".nmind")
                    type = NMHyperlinkLinkType.MineTroDocumentUrl;

                switch (type)
                {
                    case NMHyperlinkLinkType.Url:
                        branch.CreateHyperlinkUrl(url);
                        break;

                    case NMHyperlinkLinkType.MineTroDocumentUrl:
                        branch.CreateHyperlinkMineTroDocument(url, null);
                        break;

                    default:
                        break;
                }
                using (HyperlinkSettingsDialog hlDlg = new HyperlinkSettingsDialog())
                    hlDlg.EditBranch(branch);
            });
        }

        private void DragOperation(DragEventArgs drgevent, bool dropping)
        {
            if (Map == null)
            {
                drgevent.Effect = DragDropEffects.None;
                DragAnimation = null;
                return;
            }

            Keys keys = ModifierKeys;

            PointF point = ToClient(PointToClient(Control.MousePosition));
            NMGraphic target = Map.GraphicUnderPoint(point, MapUI.SelectedGraphics);
            NMMapBranch targetBranch = target != null ? target.Branch : null;
            ICollection<NMGraphic> graphics = GetSelectedGraphics();

            NMGraphic singleGraphic = target;
            if (singleGraphic == null && graphics.Count == 1)
            {
                foreach (NMGraphic graphic in graphics)
                {
                    singleGraphic = graphic;
                    break;
                }
            }

            IDataObject dataObject = drgevent.Data;

            bool isImageObject = false;
            if (dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                object[] files = dataObject.GetData(DataFormats.FileDrop)
                    as object[];

                if (files != null && files.Length == 1)
                {
                    isImageObject = ImageUtil.IsImage(files[0] as string);
                }

                if (!isImageObject)
                    isImageObject = dataObject.GetDataPresent(NMDataTypes.ImageData) ||
                                    dataObject.GetDataPresent(NMDataTypes.NamedImageData) ||
                                    dataObject.GetDataPresent(DataFormats.Bitmap);
            }

            if (dataObject.GetDataPresent(NMDataTypes.NamedImageData) ||
                dataObject.GetDataPresent(NMDataTypes.ImageData) ||
                dataObject.GetDataPresent(DataFormats.Bitmap))
                isImageObject = true;

            if (dataObject.GetDataPresent(NMDataTypes.Adornment))
            {
                drgevent.Effect = DragDropEffects.Move;
                if (target == null)
                    drgevent.Effect = DragDropEffects.None;

                DragAdornment(drgevent);
            }
            else
            if (dataObject.GetDataPresent(NMDataTypes.OutlineNumber) && 
                IsDraging &&
                draggedGraphic != null &&
                targetBranch != null &&
                draggedGraphic.Graphic.Branch == targetBranch)
            {
                drgevent.Effect = DragDropEffects.Move;

                DragAdornment(drgevent);

            }
            else
                if (isImageObject)
                {
                    if (target != null || graphics.Count == 1)
                        drgevent.Effect = DragDropEffects.Copy;
                    else
                        drgevent.Effect = DragDropEffects.None;

                    if (target != null)
                        UpdateDragAnimation(singleGraphic, new RectangleF());
                    else if (graphics.Count == 1)
                    {
                        string file;
                        byte[] data;
                        Image img;
                        GetImageData(drgevent, out file, out data, out img);
                        if (img == null)
                        {
                            UpdateDragAnimation(null, new RectangleF());
                        }
                        else
                        {
                            RectangleF rect = new RectangleF();
                            rect.Location = ToClient(PointToClient(Control.MousePosition));
                            Size size = DropImageSize(img);
                            rect.Inflate(size.Width / 2, size.Height / 2);
                            UpdateDragAnimation(singleGraphic, rect);
                            img.Dispose();
                        }
                    }

                    if (dropping)
                    {
                        if (drgevent.Effect != DragDropEffects.None)
                            DropImage(drgevent, singleGraphic);
                    }
                }
                else if (dataObject.GetDataPresent(DataFormats.FileDrop))
                {
                    object[] files = dataObject.GetData(DataFormats.FileDrop)
                        as object[];
                    if (files == null || files.Length != 1)
                        drgevent.Effect = DragDropEffects.None;
                    else
                    {
                        string filename = (string)files[0];

                        if (graphics.Count == 1 || target != null)
                        {
                            drgevent.Effect = DragDropEffects.Link;
                            UpdateDragAnimation(singleGraphic, new RectangleF());
                        }
                        else
                            drgevent.Effect = DragDropEffects.None;

                        if (dropping && drgevent.Effect != DragDropEffects.None)
                            DropFile(drgevent, singleGraphic, filename);
                    }
                }
                else if (dataObject.GetDataPresent("UniformResourceLocator") &&
                         dataObject.GetDataPresent("Text"))
                {
                    drgevent.Effect = DragDropEffects.Link;
                    UpdateDragAnimation(singleGraphic, new RectangleF());
                    if (dropping)
                        DropLink(drgevent, singleGraphic,
                            (string)dataObject.GetData("Text"));
                }
                else if (DocExchange.IsDocument(dataObject))
                {
                    Document doc = DocExchange.GetDocument(null, null, dataObject);
                    if (doc != null)
                    {
                        drgevent.Effect = DragDropEffects.Copy;

                        // Create Hint
                        DocumentUI docUI = new DocumentUI(
                            DocumentUI.GetSource(this));
                        docUI.LineWidth = 200;
                        docUI.Document = doc;
                        Size docSz = Size.Round(docUI.DocumentPreferredSize);
                        UpdateDragAnimation(singleGraphic, new RectangleF(ToClient(
                            PointToClient(Control.MousePosition)), ToClient(docSz)));

                        if (dropping)
                            DropTextDocument(drgevent, singleGraphic, doc);
                    }
                }
                else if (dataObject.GetDataPresent(DataFormats.Text) ||
                         dataObject.GetDataPresent(DataFormats.UnicodeText))
                {
                    object dataContent;
                    dataContent = dataObject.GetData(DataFormats.UnicodeText);
                    if (dataContent == null)
                        dataContent = dataObject.GetData(DataFormats.Text);
                }
                else
                    drgevent.Effect = DragDropEffects.None;

            if (drgevent.Effect == DragDropEffects.None)
                DragAnimation = null;
        }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);
            if (Map == null)
                return;

            dragGroup = UndoManager.BeginGroup(Map);
            Map.BeginUpdatingMapCanvas();
            dragFeedback = dragEntered = System.Environment.TickCount;
            DragOperation(drgevent, false);
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
            if (Map == null)
                return;

            DragOperation(drgevent, true);
            draggedGraphic = null;
            DragAnimation = null;
            Map.EndUpdatingMapCanvas();
            UndoManager.EndGroup(Map, dragGroup);
            dragGroup = null;
        }

        protected void AutoDragScroll()
        {
            if (System.Environment.TickCount < dragEntered + 1000)
                return;

            Point mouseLocation = PointToClient(Control.MousePosition);
            Rectangle displayRectangle = DisplayRectangle;
            if (displayRectangle.Width < 40 || displayRectangle.Height < 40)
                return;

            float dx = 0;
            float dy = 0;

            if (mouseLocation.X < displayRectangle.X + 20)
                dx = -1;
            else if (mouseLocation.X > displayRectangle.Right - 20)
                dx = 1;

            if (mouseLocation.Y < displayRectangle.Y + 20)
                dy = -1;
            else if (mouseLocation.Y > displayRectangle.Bottom - 20)
                dy = 1;

            PropertionalScroll(dx * 0.03f, dy * 0.03f);
        }

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);
            int t = System.Environment.TickCount;
            if (t < dragFeedback + 50)
                return;

            dragFeedback = t;

            AutoDragScroll();

            DragOperation(drgevent, false);
            Animations.UpdateAnimations();
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            if (Map == null)
                return;

            Map.EndUpdatingMapCanvas();
            UndoManager.EndGroup(Map, dragGroup);
            dragGroup = null;

            draggedGraphic = null;
            DragAnimation = null;
        }

        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent)
        {
            Animations.UpdateAnimations();
            base.OnQueryContinueDrag(qcdevent);
        }

        protected RectangleF SelectionRect
        {
            get { return rubbberBand; }
            set 
            {
                if (Map == null)
                    return;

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

                if (rubbberBand == value)
                    return;

                InvalidateRubberband();
                Invalidate(GetSelectedGraphics());
                rubbberBand = value;
                InvalidateRubberband();
                Invalidate(GetSelectedGraphics());
            }
        }

        private void InvalidateRubberband()
        {
            RectangleF rect = rubbberBand;
            rect.Inflate(1, 1);
            Rectangle c = ToControl(rect);
            c.Inflate(2, 2);
            if (rubbberBand != Rectangle.Empty)
            {
                Invalidate(c);
                Invalidate(GetSelectedGraphics());
            }
        }

        public ICollection<NMGraphic> GetSelectedGraphics()
        {
            Dictionary<NMGraphic, NMGraphic> resultSelection = 
                new Dictionary<NMGraphic, NMGraphic>();

            if (Map == null)
                return resultSelection.Keys;

            foreach (NMGraphic selectedGraphics in MapUI.SelectedGraphics)
                resultSelection[selectedGraphics] = selectedGraphics;

            if (mouseDownAction != MouseDownAction.SelectRect)
                return resultSelection.Keys;

            Dictionary<NMGraphic, NMGraphic> tmpNewSelection =
                    new Dictionary<NMGraphic, NMGraphic>();

            if (rubberBandSelectableGraphicsTmp != null && 
                rubbberBand != Rectangle.Empty)
            {
                RectangleF selectionRect = SelectionRect;
                foreach (NMGraphic graphic in 
                    rubberBandSelectableGraphicsTmp.Keys)
                {
                    if (graphic.HitTest(selectionRect))
                        tmpNewSelection[graphic] = graphic;
                }
            }

            SelectionMode tmpMode = CurrentSelectionMode;
            if (mouseDownInfo != null)
                tmpMode = mouseDownInfo.MouseDownSelectionMode;

            switch (tmpMode)
            {
                case SelectionMode.Add:
                    foreach (NMGraphic item in resultSelection.Keys)
                        tmpNewSelection[item] = item;
                    return tmpNewSelection.Keys;
                case SelectionMode.Xor:
                    foreach (NMGraphic item in resultSelection.Keys)
                    {
                        if (tmpNewSelection.ContainsKey(item))
                            tmpNewSelection.Remove(item);
                        else
                            tmpNewSelection[item] = item;
                    }
                    return tmpNewSelection.Keys;
                default:
                    return tmpNewSelection.Keys;
            }
        }

        private void UpdateSelectionFromRect()
        {
            if (Map == null)
                return;

            Invalidate(selection0);

            ICollection<NMGraphic> curSelection = GetSelectedGraphics();
            MapUI.GraphicsSelection.SelectExclusive(curSelection);

            Invalidate(curSelection);

            OnSelectionChanged();
        }
    }
}
