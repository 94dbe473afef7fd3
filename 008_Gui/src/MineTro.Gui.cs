/*
 * Two pieces of resize UI live here. The first is a binding converter that caps a double at a
 * limit. The second is an adorner on the controller's topic view that hosts one Thumb on the
 * boundary between a leading and a trailing element and re-raises the thumb's drag events with
 * itself as sender. The adorner listens to the controller's PartsChanged event, which resizes the
 * thumb and forces a new measure. Dispose must be called to drop that subscription.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MineTro.Gui.Adorners;

class MinimumConverter : System.Windows.Data.IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Both value and parameter must be boxed doubles, or the cast throws; for example, value
        // 300 with parameter 200 gives 200, while value 150 gives 150.
        if (((double)value) > (double)parameter)
        {
            return (double)parameter;
        }

        return (double)value;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // The converter only works one way.
        throw new System.NotSupportedException();
    }
}

class ResizeThumbAdorner : NMAdorner
{
    public event DragStartedEventHandler ThumbDragStarted;
    public event DragDeltaEventHandler ThumbDragDelta;
    public event DragCompletedEventHandler ThumbDragCompleted;
    UIElement leadingElement;
    UIElement trailingElement;
    bool isVertical;
    Thumb thumb;
    NodePartsController controller;
    /// <summary>
    /// At least one element must be non-null; when only one is given it must be an ImageCanvas,
    /// because ArrangeOverride casts it.
    /// </summary>
    public ResizeThumbAdorner(NodePartsController owner, UIElement adorningElement, UIElement adorningElement2, bool vertical)
        : base(owner.TopicView)
    {
        controller = owner;
        isVertical = vertical;
        leadingElement = adorningElement;
        trailingElement = adorningElement2;
        thumb = new Thumb
        {
            Cursor = isVertical ? Cursors.SizeNS : Cursors.SizeWE
        };
        thumb.DataContext = this;
        thumb.Style = isVertical
            ? Application.Current.FindResource(ResourceStrings.GetDecodedString(25563)) as Style
            : Application.Current.FindResource(ResourceStrings.GetDecodedString(25505)) as Style;
        // The PartsChanged subscription made here stays alive until Dispose calls DetachEvents.
        AttachEvents();
        UpdateThumbSize();
        VisualChildren.Add(thumb);
    }
    void AttachEvents()
    {
        thumb.DragStarted += OnThumbDragStarted;
        thumb.DragDelta += OnThumbDragDelta;
        thumb.DragCompleted += OnThumbDragCompleted;
        controller.PartsChanged += OnPartsChanged;
    }
    void OnPartsChanged(object e, System.EventArgs o)
    {
        UpdateThumbSize();
        this.InvalidateMeasure();
    }
    void DetachEvents()
    {
        thumb.DragStarted -= OnThumbDragStarted;
        thumb.DragDelta -= OnThumbDragDelta;
        thumb.DragCompleted -= OnThumbDragCompleted;
        controller.PartsChanged -= OnPartsChanged;
    }
    void UpdateThumbSize()
    {
        // Only the cross-axis length is set, so a vertical-resize thumb spans the content width;
        // its thickness comes from the style.
        if (isVertical)
        {
            thumb.Width = controller.TopicContentRect.Width;
        }
        else
        {
            thumb.Height = controller.TopicContentRect.Height;
        }
    }
    protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
    {
        UpdateThumbSize();
        thumb.Measure(constraint);
        return thumb.DesiredSize;
    }

    protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
    {
        Point o;
        // The origin comes from the leading element's Canvas position, falling back to the
        // trailing element's.
        if (leadingElement != null)
        {
            o = new Point(Canvas.GetLeft(leadingElement), Canvas.GetTop(leadingElement));
        }
        else
        {
            double id = Canvas.GetLeft(trailingElement);
            double ly = Canvas.GetTop(trailingElement);
            o = new Point(id, ly);
        }

        // X is pinned to 0, and half the thumb height is subtracted so the thumb centres on the
        // boundary; for example, leading top 40, height 100 and thumb height 6 give Y = 40 - 3 +
        // 100 = 137.
        if (isVertical)
        {
            o.X = 0;
            o.Y += (-thumb.DesiredSize.Height / 2);
            if (leadingElement != null && trailingElement != null)
            {
                o.Y += GetDesiredSize(leadingElement).Height;
            }
            else if (leadingElement != null)
            {
                // With only one element, the edge is shifted by that element's GetModelRotation
                // value.
                o.Y += (GetDesiredSize(leadingElement).Height - ((ImageCanvas)leadingElement).GetModelRotation());
            }
            else
            {
                o.Y += ((ImageCanvas)trailingElement).GetModelRotation();
            }
        }
        else
        {
            o.Y = 0;
            o.X += (-thumb.DesiredSize.Width / 2);
            if (leadingElement != null && trailingElement != null)
            {
                // For a rich-text leading element, X is taken from the trailing element's left
                // edge minus its GetModelRotation, ignoring the leading width.
                if (leadingElement is MineTro.Gui.View.NodeParts.NMRichTextView)
                {
                    o.X = (Canvas.GetLeft(trailingElement) - ((ImageCanvas)trailingElement).GetModelRotation()) - (thumb.DesiredSize.Width / 2);
                }
                else
                {
                    o.X += GetDesiredSize(leadingElement).Width;
                }
            }
            else if (leadingElement != null)
            {
                o.X += (GetDesiredSize(leadingElement).Width - ((ImageCanvas)leadingElement).GetModelRotation());
            }
            else
            {
                o.X += ((ImageCanvas)trailingElement).GetModelRotation();
            }
        }

        thumb.Arrange(new Rect(o, thumb.DesiredSize));

        // The adorner keeps the full final size; only the thumb is placed.
        return finalSize;
    }
    Size GetDesiredSize(UIElement e)
    {
        return e.DesiredSize;
    }
    void OnThumbDragCompleted(object e, DragCompletedEventArgs o)
    {
        // Drag events are forwarded with the adorner as sender, so handlers can read its fields.
        if (ThumbDragCompleted != null) { ThumbDragCompleted(this, o); }
    }
    void OnThumbDragDelta(object e, DragDeltaEventArgs o)
    {
        if (ThumbDragDelta != null) { ThumbDragDelta(this, o); }
    }
    void OnThumbDragStarted(object e, DragStartedEventArgs o)
    {
        if (ThumbDragStarted != null) { ThumbDragStarted(this, o); }
    }
    public override void Dispose()
    {
        // Events are detached before the thumb leaves the visual tree and the base disposes.
        DetachEvents();
        VisualChildren.Remove(thumb);

        base.Dispose();
    }
}
