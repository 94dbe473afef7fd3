/*
 * Lets an AdornmentVisual be dragged by wrapping it in a DataObject under the NM5AdornmentFormat
 * name, and marks it with an attached boolean while the drag is in progress. SourceUI must be set
 * before the drag framework calls in, because IsDraggable, GetDataObject and FinishDrag all read
 * it rather than their element argument. GetDataObject sets the flag to true and FinishDrag sets
 * it back to false.
 */
using MineTro.Wpf.DragAndDrop;
using System.Windows;
using static MineTro.Controller.DataCommands;

namespace MineTro.Gui.Controls
{
    public class AdornmentVisualDragAdvisor : IDragSourceAdvisor
    {
        /// <summary>
        /// Attached flag that defaults to false; any element can read it through
        /// GetIsDragSourceElement, but only this class can set it.
        /// </summary>
        public static readonly DependencyProperty IsDragSourceElementProperty =
            DependencyProperty.RegisterAttached(
            "IsDragSourceElement", typeof(bool), typeof(AdornmentVisualDragAdvisor),
          new UIPropertyMetadata(false));
        public static bool GetIsDragSourceElement(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDragSourceElementProperty);
        }

        private static void SetIsDragSourceElement(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDragSourceElementProperty, value);
        }
        UIElement _SourceUI;
        public UIElement SourceUI
        {
            get { return _SourceUI; }
            set { _SourceUI = value; }
        }

        public DragDropEffects SupportedEffects
        {
            get { return DragDropEffects.Copy | DragDropEffects.Move; }
        }

        /// <summary>
        /// Returns null when SourceUI is not an AdornmentVisual, so no drag payload is produced.
        /// </summary>
        public DataObject GetDataObject(UIElement draggedElement)
        {
            AdornmentVisual sourceItem = SourceUI as AdornmentVisual;
            if (sourceItem != null)
            {
                DataObject dataObject = new DataObject(NM5AdornmentFormat.Name, sourceItem);
                SetIsDragSourceElement(sourceItem, true);
                return dataObject;
            }
            return null;
        }

        /// <summary>
        /// Clears the flag on whatever SourceUI holds now, so SourceUI must not be reassigned
        /// between GetDataObject and FinishDrag.
        /// </summary>
        public void FinishDrag(UIElement draggedElement, DragDropEffects finalEffects)
        {
            AdornmentVisual sourceItem = SourceUI as AdornmentVisual;
            SetIsDragSourceElement(sourceItem, false);
        }

        public bool IsDraggable(UIElement dragElement)
        {
            return SourceUI is AdornmentVisual;
        }

        public UIElement GetTopContainer()
        {
            return SourceUI;
        }

        public UIElement GetDraggableElementAtMousePosition()
        {
            return null;
        }
    }
}
