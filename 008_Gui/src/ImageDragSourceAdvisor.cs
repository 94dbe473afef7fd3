using System.Windows;
using MineTro.Wpf.DragAndDrop;

/// <summary>
/// Lets the image of a focused image canvas be dragged out as a bitmap.
/// </summary>
internal class ImageDragSourceAdvisor : IDragSourceAdvisor
{
    public UIElement SourceUI { get; set; }

    public DragDropEffects SupportedEffects
    {
        get { return DragDropEffects.Copy; }
    }

    public DataObject GetDataObject(UIElement draggedElement)
    {
        var canvas = SourceUI as ImageCanvas;
        if (canvas == null || canvas.Model.Image == null) {
            return null;
        }

        return new DataObject(DataFormats.Bitmap, canvas.Model.Image);
    }

    public void FinishDrag(UIElement draggedElement, DragDropEffects finalEffects)
    {
    }

    public bool IsDraggable(UIElement dragElement)
    {
        return SourceUI is ImageCanvas;
    }

    public UIElement GetTopContainer()
    {
        return SourceUI;
    }

    public UIElement GetDraggableElementAtMousePosition()
    {
        return SourceUI != null && SourceUI.IsMouseOver ? SourceUI : null;
    }
}
