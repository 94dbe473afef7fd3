/*
 * Manages selection and drag-resizing of a topic node's parts: one text view and up to four images
 * on its left, right, top and bottom. Parts are registered through AddPart and RemovePart, and
 * focus and mouse events on the node, the text and the images decide which part is selected.
 * Selecting a part builds ResizeThumbAdorner objects, and their drag deltas become width and
 * height changes on the node's TopicNodeShape, with each drag bracketed by an undo group. The
 * shared state is focusedElement together with the resizers list: ClearSelection disposes the
 * adorners and resets the focus, and the mouse and edit-mode handlers call it before building new
 * ones. The external TopicResizer is shown after a text selection or ClearSelection, and hidden
 * when an image is selected or the node loses focus.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MineTro;
using MineTro.Gui.View.NodeParts;
using MineTro.Gui.View.ShapeElement.Resizer;
using MineTro.Gui.ViewModel.NodeParts;
using MineTro.Utils;

#endregion

internal class NodePartsController : IDisposable
{
    /// <summary>
    /// Raised by AddPart each time an image or the text part is registered.
    /// </summary>
    public event EventHandler PartsChanged;
    /// <summary>
    /// Raised when adorners are built for the text, or when SelectImagePart moves the focus to a
    /// different image.
    /// </summary>
    public event EventHandler LayoutChanged;

    /// <summary>
    /// The four image parts that are tracked in thumbs; the Text part is handled separately through
    /// textView.
    /// </summary>
    private static readonly PartsEnum[] PARTS_ENUMS = {
                                                          PartsEnum.LeftImage, PartsEnum.RightImage,
                                                          PartsEnum.TopImage, PartsEnum.BottomImage
                                                      };

    /// <summary>
    /// Either the text view, one of the image canvases, or null when nothing is selected.
    /// </summary>
    public FrameworkElement SelectedElement
    {
        get { return focusedElement; }
    }

    public OffscreenNodeVisual TopicView
    {
        get { return topicShape; }
    }

    internal void SetResizer(TopicResizer e)
    {
        topicResizer = e;
    }

    public Rect TopicContentRect
    {
        get { return topicShape.ViewModel.TopicShapeModel.MainContentRect; }
    }

    /// <summary>
    /// Topic-level selection, which gates the mouse handlers below; it is also forwarded to the
    /// text view when one is registered.
    /// </summary>
    public bool IsSelected
    {
        get { return isTopicSelected; }
        set
        {
            isTopicSelected = value;
            if (textView != null)
                textView.IsTopicSelected = value;
            // Deselecting the topic also drops any part selection and its adorners.
            if (value == false)
                this.ClearSelection();
        }
    }

    /// <summary>
    /// Maps each registered image part to its canvas; only keys from PARTS_ENUMS are added, and it
    /// is searched in reverse to find a canvas's part.
    /// </summary>
    private Dictionary<PartsEnum, ImageCanvas> thumbs = new Dictionary<PartsEnum, ImageCanvas>();

    /// <summary>
    /// Hooks the node's mouse and focus events; Dispose removes these same four handlers.
    /// </summary>
    public NodePartsController(OffscreenNodeVisual topicShape)
    {
        this.topicShape = topicShape;
        this.topicShape.MouseDown += HandleTopicShapeMouseDown;
        this.topicShape.MouseEnter += HandleTopicShapeMouseEnter;
        this.topicShape.GotFocus += HandleTopicShapeGotFocus;
        this.topicShape.LostFocus += HandleTopicShapeLostFocus;
    }

    /// <summary>
    /// Losing focus drops the part selection and hides the topic resizer.
    /// </summary>
    private void HandleTopicShapeLostFocus(object sender, RoutedEventArgs e)
    {
        ClearSelection();
        if (topicResizer != null)
        {
            topicResizer.Visibility = Visibility.Hidden;
        }
    }

    private void HandleTopicShapeGotFocus(object sender, RoutedEventArgs e)
    {
        var textView = e.OriginalSource as NMRichTextView;
        // The text gained focus while a different part (an image) was selected, so the selection
        // switches to the text and its boundary adorners.
        if (textView != null && focusedElement != null && focusedElement != this.textView)
        {
            ClearSelection();
            AddResizableElement();
        }

        if (e.OriginalSource is ImageCanvas)
        {
            var image = (ImageCanvas) e.OriginalSource;
            // Finds the part key whose registered canvas is the focused image.
            PartsEnum parts = thumbs.Keys.First(p => thumbs[p] == image);
            SelectImagePart(image, parts);
        }

        // Any focus landing on the text view makes the topic resizer visible, whether or not the
        // selection changed above.
        if (topicResizer != null && e.OriginalSource is NMRichTextView)
        {
            topicResizer.Visibility = Visibility.Visible;
        }
    }

    private void HandleTopicShapeMouseEnter(object sender, MouseEventArgs e)
    {
        // Only a direct hit on the node itself counts, not events bubbling up from a part.
        if (e.OriginalSource != this.topicShape)
            return;
        if (!IsSelected)
            return;
        if (HasSelection())
            return;
        if (textView == null)
            return;
        // With the topic selected and no part selected, hovering the node hands keyboard focus to
        // the text.
        textView.Focus();
    }

    private void HandleTopicShapeMouseDown(object sender, MouseButtonEventArgs e)
    {
        // A click on the node's own area, outside every part, clears the part selection.
        if (e.OriginalSource != this.topicShape)
            return;

        ClearSelection();
    }

    internal void AddPart(PartsEnum parts, FrameworkElement element)
    {
        // Image parts must be ImageCanvas instances; each gets the thumb mouse handler and is
        // stored in thumbs.
        if (Array.IndexOf(PARTS_ENUMS, parts) >= 0)
        {
            var thumb = element as ImageCanvas;
            thumb.MouseDown += HandleThumbMouseDown;
            thumbs.Add(parts, thumb);
            PartsChanged.RaiseEvent(this, new EventArgs());
        }

        // Any part that is neither an image nor Text stops here without raising PartsChanged
        // again.
        if (parts != PartsEnum.Text)
            return;

        this.textView = element as NMRichTextView;
        this.textView.MouseDown += HandleTextViewMouseDown;
        this.textView.OnTextEditModeChanged += HandleOnTextEditModeChanged;
        PartsChanged.RaiseEvent(this, new EventArgs());
    }

    /// <summary>
    /// Switching edit mode rebuilds the selection; text adorners come back only when an edit box
    /// exists.
    /// </summary>
    private void HandleOnTextEditModeChanged(object sender, EventArgs e)
    {
        ClearSelection();
        if (this.textView.EditBox != null)
        {
            AddResizableElement();
        }
    }

    private void HandleTextViewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Only a left-button press on the text of a selected topic, while the text is not already
        // focused, rebuilds the selection.
        if (e.LeftButton != MouseButtonState.Pressed)
            return;
        if (!IsSelected)
            return;
        if (focusedElement == this.textView)
            return;
        ClearSelection();
        AddResizableElement();
    }

    /// <summary>
    /// Selects the text and creates one adorner per image present, each sitting on the boundary
    /// between that image and the text. Element order follows screen order: left image before text,
    /// text before right image, top image before text, text before bottom image. The last argument
    /// is true for the top and bottom pairs and false for left and right.
    /// </summary>
    private void AddResizableElement()
    {
        this.textView.IsSelected = true;
        focusedElement = this.textView;

        if (thumbs.ContainsKey(PartsEnum.LeftImage))
        {
            var resizer = new ResizeThumbAdorner(this, thumbs[PartsEnum.LeftImage], textView, false);
            resizers.Add(resizer);
            HookDragEvents(resizer);
            resizer.ThumbDragDelta += HandleResizerResizeTextLeft;
        }

        if (thumbs.ContainsKey(PartsEnum.RightImage))
        {
            var resizer = new ResizeThumbAdorner(this, textView, thumbs[PartsEnum.RightImage], false);
            resizers.Add(resizer);
            HookDragEvents(resizer);
            resizer.ThumbDragDelta += HandleResizerResizeTextRight;
        }

        if (thumbs.ContainsKey(PartsEnum.TopImage))
        {
            var resizer = new ResizeThumbAdorner(this, thumbs[PartsEnum.TopImage], textView, true);
            resizers.Add(resizer);
            HookDragEvents(resizer);
            resizer.ThumbDragDelta += HandleResizerResizeTextTop;
        }

        if (thumbs.ContainsKey(PartsEnum.BottomImage))
        {
            var resizer = new ResizeThumbAdorner(this, textView, thumbs[PartsEnum.BottomImage], true);
            resizers.Add(resizer);
            HookDragEvents(resizer);
            resizer.ThumbDragDelta += HandleResizerResizeTextBottom;
        }

        // Listeners are told after all adorners exist, so they see the full set.
        LayoutChanged.RaiseEvent(this, EventArgs.Empty);

        if (topicResizer != null)
        {
            topicResizer.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Clears now but rebuilds later on the dispatcher thread, so the new adorners are made against
    /// the parts that exist when the delegate runs; an image part missing from thumbs by then is
    /// skipped.
    /// </summary>
    public void ScheduleSelectionUpdate(PartsEnum part)
    {
        ClearSelection();
        topicShape.RunOnDispatcherThreadAsync(delegate {
            if (part == PartsEnum.Text)
            {
                AddResizableElement();
                return;
            }

            if (thumbs.ContainsKey(part))
            {
                SelectImagePart(thumbs[part], part);
            }
        });
    }

    /// <summary>
    /// Every adorner gets these two handlers so that each drag opens and closes one undo group.
    /// </summary>
    private void HookDragEvents(ResizeThumbAdorner resizer)
    {
        resizer.ThumbDragStarted += HandleMouseDragElementBehaviorSuspendDragChanges;
        resizer.ThumbDragCompleted += HandleMouseDragElementBehaviorResumeDragChanges;
    }

    /// <summary>
    /// Closes the undo group opened at drag start, ending the group for this drag.
    /// </summary>
    private void HandleMouseDragElementBehaviorResumeDragChanges(object sender, DragCompletedEventArgs e)
    {
        transactionGroup.Dispose();
        transactionGroup = null;
    }

    private void HandleMouseDragElementBehaviorSuspendDragChanges(object sender, DragStartedEventArgs e)
    {
        // Groups the changes made by the drag-delta handlers on this topic node until the drag
        // completes.
        transactionGroup = UndoManager.BeginGroup(this.topicShape.ViewModel.TopicNode);
    }

    #region Mouse_Dragging_Events

    /**  
     *  Sets the left boundary of the textview (Text (T) and LeftImage(L) positions are changed)
     */

    private void HandleResizerResizeTextLeft(object sender, DragDeltaEventArgs e)
    {
        // The drag delta moves the boundary shared by the left image and the text; the sign is
        // passed as is.
        SetHorizontalBoundary(PartsEnum.LeftImage, PartsEnum.Text, e.HorizontalChange);
    }

    /**  
     *  Sets the right boundary of the textview (Text (T) and RightImage(R) positions are changed)
     */

    private void HandleResizerResizeTextRight(object sender, DragDeltaEventArgs e)
    {
        SetHorizontalBoundary(PartsEnum.Text, PartsEnum.RightImage, e.HorizontalChange);
    }

    /**  
     *  Sets the top boundary of the textview (TopImage(T) and Text (T) positions are changed)
     */

    private void HandleResizerResizeTextTop(object sender, DragDeltaEventArgs e)
    {
        SetVerticalBoundary(PartsEnum.TopImage, PartsEnum.Text, e.VerticalChange);
    }

    /**  
    *  Sets the bottom boundary of the textview (Text (T) and BottomImage(B) positions are changed)
    */

    private void HandleResizerResizeTextBottom(object sender, DragDeltaEventArgs e)
    {
        SetVerticalBoundary(PartsEnum.Text, PartsEnum.BottomImage, e.VerticalChange);
    }

    /**  
     * Sets the width of the left image (LeftImage(L) width is changed)
     */

    private void HandleMouseDragElementBehaviorResizeLeft(object sender, DragDeltaEventArgs e)
    {
        // Positive delta goes straight to the left image, so a 10-pixel drag right reaches
        // ResizeImageHorizontally as +10.
        SetImageWidth(PartsEnum.LeftImage, e.HorizontalChange);
    }

    /**  
    *  Sets the left boundary of the textview (Text (T) and LeftImage(L) positions are changed)
    */

    private void HandleMouseDragElementBehaviorResizeTextLeft(object sender, DragDeltaEventArgs e)
    {
        SetHorizontalBoundary(PartsEnum.LeftImage, PartsEnum.Text, e.HorizontalChange);
    }

    /**  
    * Sets the width of the right image (RightImage(R) width is changed)
    */

    private void HandleMouseDragElementBehaviorResizeRight(object sender, DragDeltaEventArgs e)
    {
        // The delta is negated for the right image: a 10-pixel drag right reaches
        // ResizeImageHorizontally as -10.
        SetImageWidth(PartsEnum.RightImage, -e.HorizontalChange);
    }

    /**  
     *  Sets the right boundary of the textview (Text (T) and RightImage(R) positions are changed)
     */

    private void HandleMouseDragElementBehaviorResizeTextRight(object sender, DragDeltaEventArgs e)
    {
        SetHorizontalBoundary(PartsEnum.Text, PartsEnum.RightImage, e.HorizontalChange);
    }

    /**  
     * Sets the height of the top image (TopImage(T) height is changed)
     */

    private void HandleMouseDragElementBehaviorResizeTop(object sender, DragDeltaEventArgs e)
    {
        // Passes the vertical delta unchanged for the top image.
        SetImageHeight(PartsEnum.TopImage, e.VerticalChange);
    }

    /**  
     *  Sets the top boundary of the textview (TopImage(T) and Text (T) positions are changed)
     */

    private void HandleMouseDragElementBehaviorResizeTextTop(object sender, DragDeltaEventArgs e)
    {
        SetVerticalBoundary(PartsEnum.TopImage, PartsEnum.Text, e.VerticalChange);
    }

    /**  
    *  Sets the Height of the Bottom image (BottomImage(B) height is changed)
    */

    private void HandleMouseDragElementBehaviorResizeBottom(object sender, DragDeltaEventArgs e)
    {
        // Negated like the right image: a 10-pixel drag down reaches ResizeImageVertically as -10.
        SetImageHeight(PartsEnum.BottomImage, -e.VerticalChange);
    }

    /**  
    *  Sets the bottom boundary of the textview (Text (T) and BottomImage(B) positions are changed)
    */

    private void HandleMouseDragElementBehaviorResizeTextBottom(object sender, DragDeltaEventArgs e)
    {
        SetVerticalBoundary(PartsEnum.Text, PartsEnum.BottomImage, e.VerticalChange);
    }

    #endregion

    /// <summary>
    /// Undoes a selection: deselects the text, unhooks and disposes every adorner, empties the list
    /// and resets focusedElement.
    /// </summary>
    private void ClearSelection()
    {
        // With nothing focused, the adorner list is left untouched and the topic resizer
        // visibility is not changed.
        if (focusedElement == null)
            return;

        var selectedText = focusedElement as NMRichTextView;
        if (selectedText != null)
        {
            selectedText.IsSelected = false;
        }

        foreach (var resizer in resizers)
        {
            resizer.ThumbDragStarted -= HandleMouseDragElementBehaviorSuspendDragChanges;
            resizer.ThumbDragCompleted -= HandleMouseDragElementBehaviorResumeDragChanges;
            resizer.Dispose();
        }
        resizers.Clear();

        focusedElement = null;

        if (topicResizer != null)
        {
            // After clearing, the topic resizer is shown again; selecting an image hides it
            // afterwards.
            topicResizer.Visibility = Visibility.Visible;
        }
    }

    internal void RemovePart(PartsEnum parts)
    {
        if (Array.IndexOf(PARTS_ENUMS, parts) >= 0 && thumbs.ContainsKey(parts))
        {
            // If the image being removed is focused, its adorners are disposed first so none stay
            // attached to it.
            if (focusedElement == thumbs[parts])
                ClearSelection();
            thumbs[parts].MouseDown -= HandleThumbMouseDown;
            thumbs.Remove(parts);
        }

        if (parts != PartsEnum.Text)
            return;
        // Removing Text when none was registered does nothing.
        if (textView == null)
            return;

        textView.MouseDown -= HandleTextViewMouseDown;
        textView.OnTextEditModeChanged -= HandleOnTextEditModeChanged;
        textView = null;
    }

    /// <summary>
    /// Asks every current adorner to measure again, for example after the part layout has changed.
    /// </summary>
    internal void InvalidateResizers()
    {
        foreach (var resizer in resizers)
        {
            resizer.InvalidateMeasure();
        }
    }

    internal bool HasSelection()
    {
        return focusedElement != null;
    }

    #region Handling Resizers

    /// <summary>
    /// Each of these four helpers casts the node's shape model to TopicNodeShape and forwards the
    /// two parts and the offset, or the single image part and offset.
    /// </summary>
    private void SetHorizontalBoundary(PartsEnum firstPart, PartsEnum secondPart, double offset)
    {
        ((TopicNodeShape) topicShape.ViewModel.TopicShapeModel).ShiftPartWidths(firstPart, secondPart, offset);
    }

    private void SetVerticalBoundary(PartsEnum firstPart, PartsEnum secondPart, double offset)
    {
        ((TopicNodeShape) topicShape.ViewModel.TopicShapeModel).ShiftPartHeights(firstPart, secondPart, offset);
    }

    private void SetImageHeight(PartsEnum imagePart, double offset)
    {
        ((TopicNodeShape) topicShape.ViewModel.TopicShapeModel).ResizeImageVertically(imagePart, offset);
    }

    private void SetImageWidth(PartsEnum imagePart, double offset)
    {
        ((TopicNodeShape) topicShape.ViewModel.TopicShapeModel).ResizeImageHorizontally(imagePart, offset);
    }

    #endregion

    #region Resizable Element Editing

    /// <summary>
    /// Undo group for the drag in progress; set on drag start and reset to null on drag completion.
    /// </summary>
    private UndoManagerGroup transactionGroup;
    /// <summary>
    /// Adorners of the current selection; emptied by ClearSelection and set to null by Dispose.
    /// </summary>
    private List<ResizeThumbAdorner> resizers = new List<ResizeThumbAdorner>();
    private FrameworkElement focusedElement;
    private TopicResizer topicResizer;
    private NMRichTextView textView;
    private OffscreenNodeVisual topicShape;
    private bool isTopicSelected;

    #endregion

    private void HandleThumbMouseDown(object sender, MouseButtonEventArgs e)
    {
        // A right-button press selects the image even when the topic is not selected; other
        // presses need the topic selected.
        if (!IsSelected && e.RightButton != MouseButtonState.Pressed)
            return;
        ClearSelection();
        var thumb = (ImageCanvas) sender;
        // Defaults to Text when the canvas is not found in thumbs; SelectImagePart then builds no
        // adorners but still focuses the canvas.
        PartsEnum parts = PartsEnum.Text;
        foreach (var p in thumbs.Keys)
            if (thumbs[p] == thumb)
                parts = p;

        SelectImagePart(thumb, parts);
    }

    /// <summary>
    /// For the chosen image, builds one adorner for the image alone, with null on its outer side,
    /// and, when text exists, a second on the image-text boundary. Both get drag hooks and the
    /// matching delta handler.
    /// </summary>
    private void SelectImagePart(ImageCanvas image, PartsEnum parts)
    {
        switch (parts)
        {
            case PartsEnum.LeftImage:
                {
                    var resizer = new ResizeThumbAdorner(this, null, thumbs[PartsEnum.LeftImage], false);
                    resizers.Add(resizer);
                    HookDragEvents(resizer);
                    resizer.ThumbDragDelta += HandleMouseDragElementBehaviorResizeLeft;
                    if (textView != null)
                    {
                        resizer = new ResizeThumbAdorner(this, thumbs[PartsEnum.LeftImage], textView, false);
                        resizers.Add(resizer);
                        HookDragEvents(resizer);
                        resizer.ThumbDragDelta += HandleMouseDragElementBehaviorResizeTextLeft;
                    }
                }
                break;

            case PartsEnum.RightImage:
                {
                    var resizer = new ResizeThumbAdorner(this, thumbs[PartsEnum.RightImage], null, false);
                    resizers.Add(resizer);
                    HookDragEvents(resizer);
                    resizer.ThumbDragDelta += HandleMouseDragElementBehaviorResizeRight;
                    if (textView != null)
                    {
                        resizer = new ResizeThumbAdorner(this, textView, thumbs[PartsEnum.RightImage], false);
                        resizers.Add(resizer);
                        HookDragEvents(resizer);
                        resizer.ThumbDragDelta += HandleMouseDragElementBehaviorResizeTextRight;
                    }
                }
                break;

            case PartsEnum.TopImage:
                {
                    var resizer = new ResizeThumbAdorner(this, null, thumbs[PartsEnum.TopImage], true);
                    resizers.Add(resizer);
                    HookDragEvents(resizer);
                    resizer.ThumbDragDelta += HandleMouseDragElementBehaviorResizeTop;
                    if (textView != null)
                    {
                        resizer = new ResizeThumbAdorner(this, thumbs[PartsEnum.TopImage], textView, true);
                        resizers.Add(resizer);
                        HookDragEvents(resizer);
                        resizer.ThumbDragDelta += HandleMouseDragElementBehaviorResizeTextTop;
                    }
                }
                break;

            case PartsEnum.BottomImage:
                {
                    var resizer = new ResizeThumbAdorner(this, thumbs[PartsEnum.BottomImage], null, true);
                    resizers.Add(resizer);
                    HookDragEvents(resizer);
                    resizer.ThumbDragDelta += HandleMouseDragElementBehaviorResizeBottom;
                    if (textView != null)
                    {
                        resizer = new ResizeThumbAdorner(this, textView, thumbs[PartsEnum.BottomImage], true);
                        resizers.Add(resizer);
                        HookDragEvents(resizer);
                        resizer.ThumbDragDelta += HandleMouseDragElementBehaviorResizeTextBottom;
                    }
                }
                break;
        }

        // Focus and the layout event happen only when the image is not already focused, so
        // reselecting the same image raises no LayoutChanged.
        if (focusedElement != image)
        {
            focusedElement = image;
            image.Focus();
            LayoutChanged.RaiseEvent(this, EventArgs.Empty);
        }

        if (topicResizer != null)
        {
            // An image selection always hides the topic resizer.
            topicResizer.Visibility = Visibility.Hidden;
        }
    }

    #region Dispose

    public void Dispose()
    {
        // Unregisters every image part and then the text, removing their mouse handlers before the
        // remaining adorners are disposed.
        foreach (PartsEnum parts in PARTS_ENUMS)
        {
            RemovePart(parts);
        }
        RemovePart(PartsEnum.Text);
        resizers.ForEach(x => x.Dispose());
        resizers = null;

        // Detaches from the node, matching the four subscriptions made in the constructor.
        topicShape.MouseDown -= HandleTopicShapeMouseDown;
        topicShape.MouseEnter -= HandleTopicShapeMouseEnter;
        topicShape.GotFocus -= HandleTopicShapeGotFocus;
        topicShape.LostFocus -= HandleTopicShapeLostFocus;
        topicShape = null;
    }

    #endregion
}
