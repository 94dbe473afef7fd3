/*
 * Lets topic nodes on a map view act as both a drag source and a drop target, and handles drops of
 * topics, adornments, images and background images. On PreviewDragEnter the advisor registers
 * itself with DragDropManager as the view's drop target only when CanHandle accepts the data.
 * IsValidDataObject is then called during the drag; it picks a target topic and keeps the helper's
 * target, data and effect plus a DropPreviewAdorner with a zoned DropIndicator. OnDropCompleted
 * acts on that stored state: it reparents or copies topics through the canvas overlay, places
 * images by the selected zone, or sets a background texture. The overlay is hidden again by
 * FinishDrag, OnDropCompleted and OnDropCancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MineTro.Controller;
using static MineTro.Controller.DataCommands;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Gui.Controls;
using MineTro.Gui.View;
using MineTro.Gui.ViewModel;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;
using MineTro.Wpf.DragAndDrop;
using NMDataFormats = MineTro.Extensibility.NMDataFormats;
using NodeParts = MineTro.Gui.ViewModel.NodeParts;

namespace MineTro.Gui
{
    /// <summary>
    /// Drag source and drop target advisor for one MapView; the same view acts as the drop target,
    /// while the drag source is whatever SourceUI is set to.
    /// </summary>
    public class TopicNodeDragAndDropAdvisor : IDragSourceAdvisor, IDropTargetAdvisor
    {
        /// <summary>
        /// Supplies the current selection; it is read each time DroppedNodes is read, so it always
        /// reflects the live selection.
        /// </summary>
        private readonly IValueProvider<IList<TopicNode>> selectedNodesProvider;
        /// <summary>
        /// Holds the per-drag state for topic drops (data object, effect, target node, source type,
        /// visual feedback, preview nodes) that IsValidDataObject fills in and OnDropCompleted
        /// consumes.
        /// </summary>
        private readonly TopicNodeDragAndDropHelper helper;
        /// <summary>
        /// Handles checking and dropping data that carries the adornment format, separately from
        /// the topic helper.
        /// </summary>
        private readonly AdornmentDragDropHelper adornmentDatHelper;
        private MapView mapview;
        /// <summary>
        /// Backing field for dropIndicatorCanvas; stays null until that property is first read.
        /// </summary>
        private DropIndicator dropIndicator;
        private DispatcherTimer dropIndicatorTimer;
        /// <summary>
        /// Preview adorner over the current target topic visual; it is replaced when the target
        /// changes and set to null when no drop is possible.
        /// </summary>
        private DropPreviewAdorner adorner;
        /// <summary>
        /// Builds the helpers, hooks PreviewDragEnter on the view so drop-target registration
        /// follows the dragged data, and turns on AllowDrop so the view receives drag events at
        /// all.
        /// </summary>
        public TopicNodeDragAndDropAdvisor(IValueProvider<IList<TopicNode>> selectedNodesProvider, MapView mapview)
        {
            this.selectedNodesProvider = selectedNodesProvider;
            this.helper = new TopicNodeDragAndDropHelper();
            this.adornmentDatHelper = new AdornmentDragDropHelper(this);
            this.AttachedMapView = mapview;
            mapview.PreviewDragEnter += HandleDragDropRegistration;
            mapview.AllowDrop = true;
        }

        private MapView AttachedMapView
        {
            get { return this.mapview; }
            set { this.mapview = value; }
        }

        /// <summary>
        /// Registration only changes when it concerns this instance, so another advisor registered
        /// on the same view is never cleared here.
        /// </summary>
        private void HandleDragDropRegistration(object sender, DragEventArgs e)
        {
            var isValid = this.CanHandle(e.Data);
            if (isValid)
            {
                // Try to register as drop target advisor
                if (DragDropManager.GetDropTargetAdvisor(this.TargetMapView) != this)
                {
                    DragDropManager.SetDropTargetAdvisor(this.TargetMapView, this);
                }
            }
            else
            {
                // Try to remove registered advisor
                if (DragDropManager.GetDropTargetAdvisor(this.TargetMapView) == this)
                {
                    DragDropManager.SetDropTargetAdvisor(this.TargetMapView, null);
                }
            }
        }
        /// <summary>
        /// NM5 topic data and adornment data are accepted directly; any other data is accepted only
        /// when the helper produces visual feedback for it.
        /// </summary>
        public bool CanHandle(IDataObject data)
        {
            if (data.GetDataPresent(NM5DataFormat.Name))
                return true;
            // Data in the MineTro adornment format holds only a resource id string; it is wrapped
            // once in an AdornmentVisual under the NM5 adornment format so the check below and
            // later drop handling see one format.
            if (data.GetDataPresent(NMDataFormats.MineTroAdornmentFormat.Name))
            {
                var adornmentID = data.GetData(NMDataFormats.MineTroAdornmentFormat.Name) as string;
                if (!data.GetDataPresent(NM5AdornmentFormat.Name))
                    data.SetData(NM5AdornmentFormat.Name, new AdornmentVisual { Adornment = new Adornment { ResourceId = adornmentID } });
            }
            if (data.GetDataPresent(NM5AdornmentFormat.Name))
                return true;

            // The helper's data object is cleared before the new data is assigned, and its
            // VisualFeedback then decides whether this data can be handled.
            this.helper.DataObject = null;
            this.helper.DataObject = data;
            return this.helper.VisualFeedback != null;
        }
        private IList<TopicNode> DroppedNodes { get { return selectedNodesProvider.Value; } }
        public UIElement SourceUI
        {
            get;
            set;
        }
        public DragDropEffects SupportedEffects
        {
            get { return DragDropEffects.Move | DragDropEffects.Copy; }
        }
        /// <summary>
        /// Returns null when the dragged element is not a topic node visual or nothing ends up
        /// selected; otherwise the selection is serialized into a DataObject.
        /// </summary>
        public DataObject GetDataObject(UIElement draggedElement)
        {
            DataObject data = null;

            var draggedTopicNodeVisual = draggedElement as TopicNodeVisual;
            if (draggedTopicNodeVisual == null)
            {
                return data;
            }

            // Dragging an unselected topic first makes it the only selection, so the drag carries
            // that topic and not an older selection.
            if (!draggedTopicNodeVisual.TopicNode.IsSelected)
            {
                this.TargetMapView.SelectExclusively(new[] { draggedTopicNodeVisual.TopicNode });
            }

            // Copies the selection into a new list before serializing, so the drag works on that
            // copy of the selection.
            var selectedTopics = new NMList<TopicNode>(DroppedNodes);
            if (selectedTopics.Count <= 0)
            {
                return data;
            }

            // Undo registrations are disabled while copying, so building the drag data does not
            // add undo entries to the document of the first selected topic.
            using (UndoManager.DisableRegistrations(selectedTopics.First()))
            {
                var xml = TopicNode.Copy(selectedTopics);

                data = new DataObject(NM5DataFormat.Name, xml);
                // Rectangle selection is disabled on the source view while the drag runs;
                // FinishDrag turns it back on.
                this.SourceMapView.RectangleSelection.IsEnabled = false;
            }

            return data;
        }
        /// <summary>
        /// Runs whatever the final effect is, restoring rectangle selection and hiding the drag
        /// overlay.
        /// </summary>
        public void FinishDrag(UIElement draggedElement, DragDropEffects finalEffects)
        {
            SourceMapView.RectangleSelection.IsEnabled = true;
            mapview.canvasDragAndDropOverlay.ShowOverlay = false;
        }
        public bool IsDraggable(UIElement draggedElement) { return false; }
        /// <summary>
        /// Maps the element directly under the mouse to a topic node through the attached
        /// drag-and-drop property, then returns that node's visual in the source map; null when
        /// there is no source view or no such node.
        /// </summary>
        public UIElement GetDraggableElementAtMousePosition()
        {
            var sourceMapView = this.SourceMapView;
            if (sourceMapView == null)
            {
                return null;
            }

            var topicNodeVisual = Mouse.DirectlyOver as DependencyObject;
            var topicNode = TopicDragAndDropAttachedPropertyHelper.GetDragAndDropTargetNode(topicNodeVisual);
            if (topicNode is null)
            {
                return null;
            }

            return (SourceMapView.MapVisual.FindTopicNodeVisual(topicNode));
        }
        public UIElement GetTopContainer()
        {
            return SourceUI;
        }
        public Point GetDropLocation(UIElement target, Point suggestedPoint, DragEventArgs e)
        {
            return suggestedPoint;
        }
        public UIElement TargetUI
        {
            get;
            set;
        }
        public bool ApplyMouseOffset { get { return false; } }
        /// <summary>
        /// Decides whether the current drag position is a valid drop and stores the chosen target
        /// in the helper; preferTarget is set to the target map view, or to null if an exception is
        /// caught.
        /// </summary>
        public bool IsValidDataObject(DragEventArgs e, out UIElement preferTarget)
        {
            // This check sits outside the try block, so the exception reaches the caller instead
            // of being logged.
            if (TargetMapView == null)
                throw new NotSupportedException("Data objects should not be dragged over something other than map view!");
            try
            {
                preferTarget = this.TargetMapView;
                if (e.Data.GetDataPresent(NM5AdornmentFormat.Name))
                {
                    // Adornment data is checked entirely by the adornment helper; no topic target
                    // is looked for.
                    return this.adornmentDatHelper.CheckData(e);
                }
                // On PreviewDragLeave the data is reported valid without recalculating the target,
                // so the state left from the last position stays as it was.
                if (e.RoutedEvent.Name == "PreviewDragLeave")
                    return true;
                if (this.helper.SourceType == TopicNodeDragAndDropHelper.SourceDataType.LmapTopicNode)
                {
                    // When dragging something over the plain MapView, switch to
                    // overlay mode and show the overlay that will add topic altenatives
                    this.TargetMapView.canvasDragAndDropOverlay.ShowOverlay = true;
                    // Layout is updated right away so the overlay's OverlayedNode is current
                    // before it is copied into the helper below.
                    this.TargetMapView.canvasDragAndDropOverlay.UpdateLayout();

                    this.helper.DataObject = e.Data;
                    this.helper.Effect = e.Effects;
                    this.helper.TargetNode = this.TargetMapView.canvasDragAndDropOverlay.OverlayedNode;

                    return true;
                }

                // The node under the preview adorner is tried first; the map-wide hit test is used
                // only when the mouse is not over the adorner.
                TopicNode targetTopicNode = null;
                if (this.adorner != null && this.adorner.AdornedElement is TopicNodeVisual)
                {
                    // Is the mouse really over the adorned element and not his dropIndicator?
                    var hitResult = VisualTreeHelper.HitTest(this.adorner, e.GetPosition(this.adorner));
                    if (hitResult != null)
                        targetTopicNode = (this.adorner.AdornedElement as TopicNodeVisual).TopicNode;
                }

                if (targetTopicNode == null)
                {
                    // Falls back to hit testing the map visual in its own coordinates; this yields
                    // null over empty map space.
                    targetTopicNode = this.TargetMapView.MapVisual.HitTest(e.GetPosition(this.TargetMapView.MapVisual));
                }

                if (targetTopicNode != null)
                {
                    // If dropping a link on the connection, set targetTopicNode to null and
                    // reparent the link to whatever we drop it on.
                    if (targetTopicNode.IsLinkLine)
                    {
                        targetTopicNode = null;
                    }

                    // If we drop a NM5DataFormat and target node cannot add more children
                    // gracefully drop to stop the red circle.
                    if (targetTopicNode != null && e.Data.GetDataPresent(NM5DataFormat.Name) && !targetTopicNode.CanAddNote && !targetTopicNode.CanAddSibling)
                    {
                        targetTopicNode = null;
                    }
                }
                // Update dropIndicator
                if (targetTopicNode == null && this.helper.TargetNode != null)
                {
                    if (this.adorner != null)
                    {
                        var adornedCanvas = this.dropIndicatorCanvas;
                        var currentMousePos = e.GetPosition(adornedCanvas);
                        var result = VisualTreeHelper.HitTest(adornedCanvas, currentMousePos);
                        if (result == null)
                        {
                            this.dropIndicatorCanvas.SelectZone("");
                            this.helper.ClearPreviewNodes();
                        }
                        else
                        {
                            this.dropIndicatorCanvas.SelectZone(this.dropIndicatorCanvas.HitTest(currentMousePos));
                        }
                    }
                    // Dropping outside of topics should set helper target to null
                    this.helper.TargetNode = null;
                    return true;
                }

                // Same target and same effect as last time: the adorner and feedback are kept and
                // only the selected zone is refreshed, which is cheaper than rebuilding everything
                // on each drag move.
                if (targetTopicNode != null && this.helper.TargetNode == targetTopicNode && this.helper.Effect == e.Effects)
                {
                    // Do not recreate the visual feedback, but try to update drop indication if needed (Alt pressed/released)
                    if (this.helper.VisualFeedback == null) //=> CheckDropPossibility already returned false 
                        return false;

                    this.UpdateDropIndicator(e);

                    // update adorner visibility when droping on map (targetTopicNode is null event if dropPossible == true)
                    if (this.helper.TargetNode == null)
                    {
                        // Update adorner location
                        var topicNodePosition = e.GetPosition(this.TargetMapView.MapVisual);
                        // Example: a mouse position of (300,200) gives a 50x50 rect from
                        // (275,175), so MakeVisible scrolls only enough to keep the area around
                        // the pointer on screen.
                        var adornerRect = new Rect(new Point(topicNodePosition.X - 25, topicNodePosition.Y - 25), new Size(50, 50));
                        this.TargetMapView.MapVisual.MakeVisible(adornerRect);
                    }

                    return true;
                }

                // A new target or effect: the helper is updated first, because
                // CheckDropPossibility and VisualFeedback read this state.
                this.helper.DataObject = e.Data;
                this.helper.Effect = e.Effects;
                this.helper.TargetNode = targetTopicNode;

                // Hack Alert: hide editbox on node targeting and showing visual feedback
                if (targetTopicNode  != null
                    && this.helper.VisualFeedback != null
                    && targetTopicNode.View.IsEditing)
                {
                    targetTopicNode.View.IsEditing = false;
                }

                // Builds or reuses the preview adorner for the new target; the drop is valid only
                // if the helper produced visual feedback.
                this.CheckDropPossibility();

                return this.helper.VisualFeedback != null;
            }
            catch (Exception ex)
            {
                MineTro.Utils.Logging.Logger.Shared.Log(MineTro.Utils.Logging.LogSeverity.Error, ex);
                preferTarget = null;
                return false;
            }
        }
        /// <summary>
        /// Acts on the state left by the last IsValidDataObject call; the finally block hides the
        /// overlay on every path, including the early returns.
        /// </summary>
        public void OnDropCompleted(UIElement target, DragEventArgs e, Point dropPoint)
        {
            try
            {
                if (e.Data.GetDataPresent(NM5AdornmentFormat.Name))
                {
                    this.adornmentDatHelper.DoDropCompleted(e);
                    return;
                }
                // Topic data from a map goes through the canvas overlay path; the zone-based
                // handling below applies to the other source types.
                if (this.helper.SourceType == TopicNodeDragAndDropHelper.SourceDataType.LmapTopicNode)
                {
                    this.DropTopicNode(e);
                }
                else
                {
                    var topicNode = this.helper.TargetNode;
                    // Without a usable target zone (no target, a boundary target, no indicator, or
                    // the Unknown zone) only a background image drop is possible.
                    if (topicNode == null || topicNode.IsBoundary || this.dropIndicator == null || this.dropIndicator.SelectedZone == DropIndicator.DropZoneName.Unknown)
                    {
                        //Target is a boundary or the map, set its background image
                        if (e.Data.GetDataPresent(NMDataFormats.MineTroBackgroundImageFormat.Name) || e.KeyStates == DragDropKeyStates.ShiftKey)
                        {
                            string resourceId = ImageHelper.GetImageResourceId(e.Data);
                            if (!string.IsNullOrEmpty(resourceId))
                            {
                                // A boundary target gets the image as its fill texture; otherwise
                                // the whole map's background texture is set.
                                if (this.helper.TargetNode != null && this.helper.TargetNode.IsBoundary)
                                {
                                    SetBackgroundImage(this.helper.TargetNode, resourceId);
                                }
                                else
                                {
                                    var mapModel = this.TargetMapView.Map;

                                    // The existing texture is cloned, or a new one made, and the
                                    // copy is assigned back, so the style receives a new
                                    // TextureImage instead of an in-place change.
                                    var currentTexture = mapModel.BackgroundStyle.TextureImage == null ? new TextureImage() : mapModel.BackgroundStyle.TextureImage.Clone();
                                    currentTexture.ImageRef = resourceId;

                                    mapModel.BackgroundStyle.TextureImage = currentTexture;
                                }
                                return;
                            }
                        }
                        // No resource id or no matching format: reporting no effect tells the drag
                        // source that nothing was dropped.
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                }
                switch (this.helper.SourceType)
                {
                    case TopicNodeDragAndDropHelper.SourceDataType.Image:
                    case TopicNodeDragAndDropHelper.SourceDataType.FileDrop:
                    case TopicNodeDragAndDropHelper.SourceDataType.Dib:
                        // Image-like sources are inserted only when the indicator has a known zone
                        // selected.
                        if (this.dropIndicatorCanvas.SelectedZone != DropIndicator.DropZoneName.Unknown)
                        {
                            InsertImageFromFile(e);
                        }
                        else
                        {
                            e.Effects = DragDropEffects.None;
                            return;
                        }
                        break;

                    default:
                        e.Effects = DragDropEffects.None;
                        break;

                }
            }
            finally
            {
                mapview.canvasDragAndDropOverlay.ShowOverlay = false;
            }
        }
        /// <summary>
        /// Drops serialized topics at the overlay's target node and index, or as floating topics on
        /// the map when the overlay has no node, all inside one undo group.
        /// </summary>
        private void DropTopicNode(DragEventArgs e)
        {
            var targetTopicNode = mapview.canvasDragAndDropOverlay.OverlayedNode;
            var reparentIndex = mapview.canvasDragAndDropOverlay.GetNodeIndex();
            int parentIndex = reparentIndex;
            this.helper.ClearPreviewNodes();

            // The topic XML is parsed into fresh nodes, so the changes below only touch these
            // copies before they are inserted.
            var copiedData = new TopicNode.TopicNodesXmlCopy(e.Data.GetData(NM5DataFormat.Name) as string);

            foreach (TopicNode topicNode in copiedData.TopLevelTopicNodes)
            {
                // A floating topic dropped onto a node becomes a normal topic so it can sit in the
                // tree under that node.
                if (topicNode.IsFloatingTopic && !(targetTopicNode is null))
                {
                    topicNode.TopicNodeType = TopicNodeType.Topic;
                }

                // Default-type topics take their layout group from the overlay's flipped state and
                // mark it as custom, so they go on the side the overlay showed.
                if (topicNode.IsDefaultTopicType)
                {
                    topicNode.View.IsInSecondLayoutGroup = this.mapview.canvasDragAndDropOverlay.IsFlipped;
                    topicNode.View.IsCustomLayoutGroupSet = true;
                }

                topicNode.RemoveCustomLayoutLocation();
            }

            if (targetTopicNode == null)
            {
                // The overlay location is made relative to the map visual's centre: with
                // VirtualLoc (600,400) and a 1000x800 map visual, the offset is (500,400) and the
                // floating topics get ManualLocation (100,0).
                var point = this.mapview.canvasDragAndDropOverlay.VirtualLoc;
                var offset = new System.Windows.Vector(this.mapview.MapVisual.ActualWidth / 2, this.mapview.MapVisual.ActualHeight / 2);
                point -= offset;
                foreach (var node in copiedData.TopLevelTopicNodes)
                {
                    node.TopicNodeType = TopicNodeType.FloatingTopic;

                    node.RemoveCustomLayoutLocation();
                    node.View.ManualLocation = point;
                }

                // Floating topics are attached to the root, with the index set to the root's last
                // subtopic, e.g. 2 for three subtopics, or -1 when there are none.
                targetTopicNode = this.mapview.Map.RootTopic;
                parentIndex = targetTopicNode.SubTopics.Count - 1;
            }

            // Groups every change made by the drop into one undo step; the group is disposed in
            // finally so it is closed even if Drop throws.
            UndoManagerGroup @undogroup = UndoManager.BeginGroup(this.mapview.Map.Document, "Drag and drop nodes");
            {
                try
                {
                    // The view model is told a move is running only while Drop executes, and only
                    // when the effect is Move rather than Copy.
                    this.mapview.MapVisual.ViewModel.IsInMovingTopicOperation = e.Effects == DragDropEffects.Move;
                    var droppedNodes = this.helper.Drop(targetTopicNode, parentIndex, e.Effects, copiedData);
                    this.mapview.MapVisual.ViewModel.IsInMovingTopicOperation = false;
                    // After a successful drop the dropped nodes replace the selection; hidden ones
                    // stay unselected. A move may remove topics that slides refer to, so slides
                    // are checked only in that case.
                    if (!droppedNodes.IsEmpty())
                    {
                        TargetMapView.ClearSelection();
                        foreach (var node in droppedNodes)
                        {
                            node.IsSelected = !node.IsHidden;
                        }
                        if (e.Effects == DragDropEffects.Move)
                        {
                            this.mapview.MapVisual.ViewModel.CheckSlidesForRemovedTopics();
                        }
                    }
                }
                finally
                {
                    @undogroup?.Dispose();
                }
            }
        }
        /// <summary>
        /// Maps a side zone of the indicator to the image location on that side of the topic;
        /// Centre, Attached and Unknown all map to Unknown.
        /// </summary>
        private NMImageLocation GetAlternateLocation(DropIndicator.DropZoneName zoneName)
        {
            switch(zoneName)
            {
                case DropIndicator.DropZoneName.East:
                    return NMImageLocation.Right;
                case DropIndicator.DropZoneName.North:
                    return NMImageLocation.Top;
                case DropIndicator.DropZoneName.South:
                    return NMImageLocation.Bottom;
                case DropIndicator.DropZoneName.West:
                    return NMImageLocation.Left;
                default:
                    return NMImageLocation.Unknown;
            }
        }
        /// <summary>
        /// Places the dragged image on the target according to the selected zone, then clears the
        /// adorner and the helper's target so the next drag starts without a target.
        /// </summary>
        private void InsertImageFromFile(DragEventArgs e)
        {
            // Width and height stay 0 and the layout mode stays Uniform unless the data carries an
            // NM5 image copy.
            double imageWidth = 0;
            double imageHeight = 0;
            Stretch layoutMode = Stretch.Uniform;

            //Get Image Attributes
            if (e.Data.GetDataPresent(NM5ImageFormat.Name))
            {
                string imageXmlCopy = e.Data.GetData(NM5ImageFormat.Name) as string;
                var image = NMImage.FromXmlCopy(imageXmlCopy);
                imageWidth = image.Width;
                imageHeight = image.Height;
                // When the image came from a topic in the same tree, its stretch mode is copied
                // from that topic's layout at the image's old location.
                var imageTopic = TopicNode.GetTopicNodeWithTopic(this.helper.TargetNode.TopLevelParent, image.TopicID);
                if (imageTopic != null)
                {
                    layoutMode = imageTopic.View.TopicShapeLayout.GetViewImage(image.Location).LayoutMode;
                }
            }

            //Insert image to target
            var resourceId = this.helper.GetImageID();
            switch (this.dropIndicatorCanvas.SelectedZone)
            {
                // Side zones fill the target's image slot at the matching location with the
                // resource, size and layout mode set above.
                case DropIndicator.DropZoneName.West:
                case DropIndicator.DropZoneName.North:
                case DropIndicator.DropZoneName.East:
                case DropIndicator.DropZoneName.South:
                    var loc = GetAlternateLocation(this.dropIndicatorCanvas.SelectedZone);
                    NMImage img = this.helper.TargetNode.Topic.GetTopicImage(loc);
                    ImageLayout layout = this.helper.TargetNode.View.TopicShapeLayout.GetViewImage(loc);

                    this.TargetMapView.SelectExclusively(new[] { this.helper.TargetNode });

                    img.Width = imageWidth;
                    img.Height = imageHeight;

                    layout.LayoutMode = layoutMode;

                    img.ResourceID = resourceId;

                    // The offscreen node visual is told which image part changed so that part is
                    // redrawn; side locations always map to a part, so HasValue is true here.
                    var imagePart = GetImagePart(this.helper.TargetNode, loc);
                    if (imagePart.HasValue)
                    {
                        var offscreenVisual = this.TargetMapView.MapVisual.GetTopicNodeVisual(this.helper.TargetNode).OffscreenVisual as OffscreenNodeVisual;
                        offscreenVisual.ViewModel.NotifyPartChanged(imagePart.Value);
                    }

                    break;
                // The centre zone sets the image as the topic's fill texture instead of a side
                // image.
                case DropIndicator.DropZoneName.Centre:
                    this.TargetMapView.SelectExclusively(new[] { this.helper.TargetNode });
                    SetBackgroundImage(this.helper.TargetNode, resourceId);
                    break;
                // The attached zone adds the image as an attached shape of the target.
                case DropIndicator.DropZoneName.Attached:
                    var imageNodeModel = this.helper.TargetNode;
                    if (imageNodeModel != null)
                    {
                        var imageNode = imageNodeModel;
                        NMShapeCommandBindings.AddAttachedShape(imageNode, AttachedShapeType.Image, resourceId);
                    }
                    break;
            }

            if (this.adorner != null)
            {
                this.adorner.Children.Clear();
            }
            this.adorner = null;
            this.helper.TargetNode = null;
        }
        /// <summary>
        /// Maps a side image location to the matching node part; any other location yields null.
        /// </summary>
        private NodeParts.PartsEnum? GetImagePart(TopicNode topicNode, NMImageLocation location)
        {
            switch (location)
            {
                case NMImageLocation.Left:
                    return NodeParts.PartsEnum.LeftImage;
                case NMImageLocation.Right:
                    return NodeParts.PartsEnum.RightImage;
                case NMImageLocation.Top:
                    return NodeParts.PartsEnum.TopImage;
                case NMImageLocation.Bottom:
                    return NodeParts.PartsEnum.BottomImage;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Same clone-then-assign pattern as the map background: the topic's fill style gets a new
        /// TextureImage carrying the resource id.
        /// </summary>
        private void SetBackgroundImage(TopicNode topicNode, string resourceId)
        {
            var topicStyle = topicNode.View.TopicNodeStyle;
            var currentTexture = topicStyle.FillStyle.TextureImage == null ? new TextureImage() : topicStyle.FillStyle.TextureImage.Clone();
            currentTexture.ImageRef = resourceId;

            topicStyle.FillStyle.TextureImage = currentTexture;
        }
        /// <summary>
        /// Adornment drags use the adornment helper's feedback; every other drag uses the topic
        /// helper's.
        /// </summary>
        public UIElement GetVisualFeedback(IDataObject obj)
        {
            if (!obj.GetDataPresent(NM5AdornmentFormat.Name))
                return this.helper.VisualFeedback;
            return this.adornmentDatHelper.VisualFeedback;
        }
        /// <summary>
        /// Only non-adornment drags show the topic preview adorner; adornment drags get none.
        /// </summary>
        public Adorner GetTargetAdorner(UIElement target, IDataObject obj)
        {
            if (!obj.GetDataPresent(NM5AdornmentFormat.Name))
                return this.adorner;
            return null;
        }
        public void OnDropCancelled()
        {
            mapview.canvasDragAndDropOverlay.ShowOverlay = false;
        }
        #region Drop Indicators & Preview

        public MapView TargetMapView
        {
            get
            {
                return this.AttachedMapView;
            }
        }

        public MapView SourceMapView
        {
            get
            {
                return this.SourceUI as MapView;
            }
        }

        /// <summary>
        /// Created lazily at 32x32; CheckDropPossibility later resizes it to the target's hit-test
        /// rect.
        /// </summary>
        DropIndicator dropIndicatorCanvas
        {
            get { return this.dropIndicator ?? (this.dropIndicator = new DropIndicator { Width = 32, Height = 32 }); }
        }

        /// <summary>
        /// When the selected zone actually changes, the timer is stopped if running and started
        /// again, so its interval counts from the latest zone change.
        /// </summary>
        private void DefereDropIndicatorTimerHandler(string zone)
        {
            var selectedZoneChanged = this.dropIndicatorCanvas.SelectZone(zone);
            if (selectedZoneChanged)
            {
                if (this.dropIndicatorTimer.IsEnabled)
                    this.dropIndicatorTimer.Stop();
                this.dropIndicatorTimer.Start();
            }
        }
        /// <summary>
        /// East points at the target itself and North or South at the target's parent; every other
        /// zone gives null.
        /// </summary>
        private TopicNode FocusedOnChildTopicNodeBasedOnDropIndicatorSelectedZone
        {
            get
            {
                switch (this.dropIndicatorCanvas.SelectedZone)
                {
                    case DropIndicator.DropZoneName.East:
                        return this.helper.TargetNode;
                    case DropIndicator.DropZoneName.North:
                        return this.helper.TargetNode.ParentTopicNode;
                    case DropIndicator.DropZoneName.South:
                        return this.helper.TargetNode.ParentTopicNode;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Does nothing until the indicator exists, a target is set and the indicator is in the
        /// visual tree; then it hit tests the mouse in indicator coordinates and selects that zone.
        /// </summary>
        private void UpdateDropIndicator(DragEventArgs e)
        {
            if (this.dropIndicator == null || this.helper.TargetNode == null || !this.dropIndicator.IsLoaded)
                return;

            var position = e.GetPosition(this.dropIndicatorCanvas);
            var indicatorZone = this.dropIndicatorCanvas.HitTest(position);
            this.dropIndicatorCanvas.SelectZone(indicatorZone);
        }

        /// <summary>
        /// Builds the preview adorner for the helper's target when a drop there is possible, reuses
        /// it when the target visual is unchanged, and removes it otherwise.
        /// </summary>
        private void CheckDropPossibility()
        {
            var topicNode = this.helper.TargetNode;
            // A target is usable when it exists, is not a boundary, and the source type is known;
            // topic data from a map also needs at least one preview node.
            if (topicNode != null
                && !topicNode.IsBoundary
                && this.helper.SourceType != TopicNodeDragAndDropHelper.SourceDataType.Unknown
                && (this.helper.SourceType != TopicNodeDragAndDropHelper.SourceDataType.LmapTopicNode
                || this.helper.PreviewNodes.Count != 0))
            {
                var topicNodeVisual = this.TargetMapView.MapVisual.FindTopicNodeVisual(topicNode);
                if (topicNodeVisual == null)
                    return;

                if (this.adorner != null && this.adorner.AdornedElement == topicNodeVisual)
                {
                    this.UpdateDropIndicatorTargetData();
                    return;
                }

                if (this.adorner != null)
                    this.adorner.Children.Clear();

                // The indicator and adorner are made invisible to hit testing so the map hit test
                // in IsValidDataObject can still find the topic under them.
                this.dropIndicatorCanvas.IsHitTestVisible = false;
                this.adorner = new DropPreviewAdorner(this.dropIndicatorCanvas, topicNodeVisual);
                this.adorner.IsHitTestVisible = false;

                // The indicator takes the topic's hit-test size and the adorner is offset to its
                // origin. Example: a rect at (10,5) sized 120x40 gives a 120x40 indicator offset
                // by (10,5), with the mask moved by (-10,-5) so it lines up with the indicator's
                // top-left.
                var hitTestRect = topicNodeVisual.ViewModel.HitTestRect;
                this.dropIndicatorCanvas.Height = hitTestRect.Height;
                this.dropIndicatorCanvas.Width = hitTestRect.Width;
                this.adorner.LocationOffset = hitTestRect.Location.ToVector();

                var clipGeometry = CreateClipGeometry(topicNodeVisual, -hitTestRect.Location.ToVector());
                // The last argument is false only for topics whose shape type is Line.
                this.dropIndicatorCanvas.TargetSiteInfo = new DropIndicator.TargetInfo(hitTestRect.Size, clipGeometry, topicNode.View.TopicNodeStyle.ShapeStyle.ShapeType != ShapeType.Line);
                this.UpdateDropIndicatorTargetData();
                return;
            }
            if (this.adorner != null)
            {
                this.adorner.Children.Clear();
                this.adorner = null;
            }
        }

        /// <summary>
        /// Returns the topic shape's mask geometry moved by the given offset, or null when the
        /// shape has no mask.
        /// </summary>
        public static System.Windows.Media.Geometry CreateClipGeometry(TopicNodeVisual adornedTarget, System.Windows.Vector offset)
        {
            var geometry = adornedTarget.ViewModel.TopicShapeModel.GetMaskGeometry();
            if (geometry != null)
            {
                geometry.Transform = new TranslateTransform(offset.X, offset.Y);
                return geometry;
            }
            return null;
        }
        /// <summary>
        /// Sets which indicator zones are offered for the current target; topic data from a map and
        /// boundary targets keep the zones as they are.
        /// </summary>
        private void UpdateDropIndicatorTargetData()
        {
            if (this.helper.SourceType == TopicNodeDragAndDropHelper.SourceDataType.LmapTopicNode)
                return;
            if (this.helper.TargetNode.IsBoundary)
                return;

            // Every zone except Unknown starts enabled and the checks below only disable zones.
            foreach (DropIndicator.DropZoneName d in Enum.GetValues(typeof(DropIndicator.DropZoneName)))
            {
                this.dropIndicatorCanvas.SetIsEnabled(d, d != DropIndicator.DropZoneName.Unknown);
            }
            if (this.helper.SourceType == TopicNodeDragAndDropHelper.SourceDataType.Image)
            {
                var data = this.helper.DataObject;
                // For an NM5 image copy taken from this same topic, the zone matching its current
                // location is disabled, e.g. an image already on the Right disables East, so it
                // cannot be dropped back where it is.
                if (!data.GetDataPresent(NMDataFormats.MineTroImageFormat.Name))
                {
                    var imageXmlCopy = data.GetData(NM5ImageFormat.Name) as string;
                    var image = NMImage.FromXmlCopy(imageXmlCopy);
                    if (image.TopicID != null && image.TopicID == this.helper.TargetNode.Topic.Id)
                    {
                        switch (image.Location)
                        {
                            case NMImageLocation.Right:
                                this.dropIndicatorCanvas.SetIsEnabled(DropIndicator.DropZoneName.East, false);
                                break;
                            case NMImageLocation.Left:
                                this.dropIndicatorCanvas.SetIsEnabled(DropIndicator.DropZoneName.West, false);
                                break;
                            case NMImageLocation.Top:
                                this.dropIndicatorCanvas.SetIsEnabled(DropIndicator.DropZoneName.North, false);
                                break;
                            case NMImageLocation.Bottom:
                                this.dropIndicatorCanvas.SetIsEnabled(DropIndicator.DropZoneName.South, false);
                                break;
                        }
                    }
                }
            }
            // Targets that cannot hold content images lose all four side zones; targets without
            // fill support lose the centre zone.
            if (this.helper.IsImageSource && !this.helper.TargetNode.CanHaveContentImage)
            {
                foreach (var d in new DropIndicator.DropZoneName[] { DropIndicator.DropZoneName.North, DropIndicator.DropZoneName.South, DropIndicator.DropZoneName.East, DropIndicator.DropZoneName.West })
                {
                    this.dropIndicatorCanvas.SetIsEnabled(d, false);
                }
            }
            if (this.helper.IsImageSource)
            {
                if (!this.helper.TargetNode.CanHaveFill)
                    this.dropIndicatorCanvas.SetIsEnabled(DropIndicator.DropZoneName.Centre, false);
            }
        }

        #endregion
    }
}
