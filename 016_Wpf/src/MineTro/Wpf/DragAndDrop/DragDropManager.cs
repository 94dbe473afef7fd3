using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MineTro.Utils;

namespace MineTro.Wpf.DragAndDrop
{
    /// <summary>
    /// Runs drag and drop for elements that have an <see cref="IDragSourceAdvisor"/> or an
    /// <see cref="IDropTargetAdvisor"/> attached. A source starts a drag once the left button
    /// has moved far enough from where it was pressed; a target asks its advisor about every drag
    /// event, shows the advisor's feedback and target adorners while the data is acceptable, and
    /// hands the drop to it. One drag runs at a time, so the state of the drag is kept statically.
    /// </summary>
    public static class DragDropManager
    {
        public static readonly DependencyProperty DragSourceAdvisorProperty =
            DependencyProperty.RegisterAttached("DragSourceAdvisor", typeof(IDragSourceAdvisor), typeof(DragDropManager),
                new PropertyMetadata(null, OnDragSourceAdvisorChanged));

        public static readonly DependencyProperty DropTargetAdvisorProperty =
            DependencyProperty.RegisterAttached("DropTargetAdvisor", typeof(IDropTargetAdvisor), typeof(DragDropManager),
                new PropertyMetadata(null, OnDropTargetAdvisorChanged));

        private static Point dragStart;
        private static Vector grabOffset;
        private static UIElement draggedElement;
        private static Adorner feedbackAdorner;
        private static Adorner targetAdorner;

        /// <summary>
        /// Raised as a drag starts, with the dragged data as the <see cref="GenericEventArgs{T}"/>
        /// value, so that drop targets can get ready for it.
        /// </summary>
        public static event EventHandler DraggingStarted;

        /// <summary>
        /// Raised when a drag has ended, dropped or not.
        /// </summary>
        public static event EventHandler DropCompleted;

        /// <summary>
        /// The data item an element shows (its data context), which a drag of the element carries.
        /// </summary>
        public static object GetDragData(DependencyObject element)
        {
            var frameworkElement = element as FrameworkElement;
            if (frameworkElement != null)
                return frameworkElement.DataContext;
            var contentElement = element as FrameworkContentElement;
            return contentElement != null ? contentElement.DataContext : null;
        }

        public static IDragSourceAdvisor GetDragSourceAdvisor(DependencyObject element)
        {
            return (IDragSourceAdvisor)element.GetValue(DragSourceAdvisorProperty);
        }

        public static void SetDragSourceAdvisor(DependencyObject element, IDragSourceAdvisor advisor)
        {
            element.SetValue(DragSourceAdvisorProperty, advisor);
        }

        public static IDropTargetAdvisor GetDropTargetAdvisor(DependencyObject element)
        {
            return (IDropTargetAdvisor)element.GetValue(DropTargetAdvisorProperty);
        }

        public static void SetDropTargetAdvisor(DependencyObject element, IDropTargetAdvisor advisor)
        {
            element.SetValue(DropTargetAdvisorProperty, advisor);
        }

        private static void OnDragSourceAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (UIElement)d;
            source.PreviewMouseLeftButtonDown -= Source_PreviewMouseLeftButtonDown;
            source.PreviewMouseMove -= Source_PreviewMouseMove;
            if (e.NewValue == null)
                return;
            ((IDragSourceAdvisor)e.NewValue).SourceUI = source;
            source.PreviewMouseLeftButtonDown += Source_PreviewMouseLeftButtonDown;
            source.PreviewMouseMove += Source_PreviewMouseMove;
        }

        private static void OnDropTargetAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (UIElement)d;
            target.DragEnter -= Target_DragOver;
            target.DragOver -= Target_DragOver;
            target.DragLeave -= Target_DragLeave;
            target.Drop -= Target_Drop;
            // An element whose advisor is removed keeps AllowDrop, since other handlers on it (the
            // plug-ins' drop advisor on a map view) still take drops.
            if (e.NewValue == null)
                return;
            target.AllowDrop = true;
            ((IDropTargetAdvisor)e.NewValue).TargetUI = target;
            target.DragEnter += Target_DragOver;
            target.DragOver += Target_DragOver;
            target.DragLeave += Target_DragLeave;
            target.Drop += Target_Drop;
        }

        private static void Source_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IDragSourceAdvisor advisor = GetDragSourceAdvisor((DependencyObject)sender);
            UIElement element = advisor.GetDraggableElementAtMousePosition() ?? e.OriginalSource as UIElement;
            draggedElement = element != null && advisor.IsDraggable(element) ? element : null;
            dragStart = e.GetPosition((IInputElement)sender);
            if (draggedElement != null)
                grabOffset = (Vector)e.GetPosition(draggedElement);
        }

        private static void Source_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (draggedElement == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition((IInputElement)sender) - dragStart;
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            IDragSourceAdvisor advisor = GetDragSourceAdvisor((DependencyObject)sender);
            UIElement dragged = draggedElement;
            draggedElement = null;
            DataObject data = advisor.GetDataObject(dragged);
            if (data == null)
                return;
            if (DraggingStarted != null)
                DraggingStarted(null, new GenericEventArgs<object>(data));
            DragDropEffects effects = DragDrop.DoDragDrop(advisor.SourceUI, data, advisor.SupportedEffects);
            advisor.FinishDrag(dragged, effects);
            RemoveAdorners();
            if (DropCompleted != null)
                DropCompleted(null, EventArgs.Empty);
        }

        private static void Target_DragOver(object sender, DragEventArgs e)
        {
            IDropTargetAdvisor advisor = GetDropTargetAdvisor((DependencyObject)sender);
            UIElement preferTarget;
            if (advisor.IsValidDataObject(e, out preferTarget))
            {
                e.Effects = (e.KeyStates & DragDropKeyStates.ControlKey) != 0 && (e.AllowedEffects & DragDropEffects.Copy) != 0
                    ? DragDropEffects.Copy
                    : e.AllowedEffects & (DragDropEffects.Move | DragDropEffects.Copy);
                ShowAdorners(advisor, preferTarget ?? advisor.TargetUI, e);
            }
            else
            {
                e.Effects = DragDropEffects.None;
                RemoveAdorners();
            }
            e.Handled = true;
        }

        private static void Target_DragLeave(object sender, DragEventArgs e)
        {
            IDropTargetAdvisor advisor = GetDropTargetAdvisor((DependencyObject)sender);
            UIElement preferTarget;
            advisor.IsValidDataObject(e, out preferTarget);
            RemoveAdorners();
            advisor.OnDropCancelled();
            e.Handled = true;
        }

        private static void Target_Drop(object sender, DragEventArgs e)
        {
            IDropTargetAdvisor advisor = GetDropTargetAdvisor((DependencyObject)sender);
            RemoveAdorners();
            UIElement preferTarget;
            if (advisor.IsValidDataObject(e, out preferTarget))
            {
                UIElement target = preferTarget ?? advisor.TargetUI;
                advisor.OnDropCompleted(target, e, advisor.GetDropLocation(target, Offset(advisor, e.GetPosition(target)), e));
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private static void ShowAdorners(IDropTargetAdvisor advisor, UIElement target, DragEventArgs e)
        {
            UIElement container = advisor.GetTopContainer() ?? advisor.TargetUI;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(container);
            if (layer == null)
                return;

            Adorner adorner = advisor.GetTargetAdorner(target, e.Data);
            if (adorner != targetAdorner)
            {
                Remove(ref targetAdorner);
                targetAdorner = adorner;
                if (adorner != null)
                    layer.Add(adorner);
            }

            UIElement feedback = advisor.GetVisualFeedback(e.Data);
            var shown = feedbackAdorner as FeedbackAdorner;
            if (feedback == null || shown == null || shown.Feedback != feedback || shown.AdornedElement != container)
            {
                Remove(ref feedbackAdorner);
                if (feedback == null)
                    return;
                shown = new FeedbackAdorner(container, feedback);
                feedbackAdorner = shown;
                layer.Add(shown);
            }
            shown.Position = Offset(advisor, e.GetPosition(container));
        }

        /// <summary>
        /// Where the dragged element's corner lies when the advisor asks for the pointer's offset
        /// inside it to be kept, else the pointer itself.
        /// </summary>
        private static Point Offset(IDropTargetAdvisor advisor, Point pointer)
        {
            return advisor.ApplyMouseOffset ? pointer - grabOffset : pointer;
        }

        private static void RemoveAdorners()
        {
            Remove(ref targetAdorner);
            Remove(ref feedbackAdorner);
        }

        private static void Remove(ref Adorner adorner)
        {
            if (adorner != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);
                if (layer != null)
                    layer.Remove(adorner);
            }
            adorner = null;
        }

        /// <summary>
        /// Paints the advisor's feedback element at the pointer.
        /// </summary>
        private sealed class FeedbackAdorner : Adorner
        {
            private Point position;

            public FeedbackAdorner(UIElement container, UIElement feedback)
                : base(container)
            {
                Feedback = feedback;
                IsHitTestVisible = false;
                feedback.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                feedback.Arrange(new Rect(feedback.DesiredSize));
            }

            public UIElement Feedback { get; private set; }

            public Point Position
            {
                set
                {
                    position = value;
                    InvalidateVisual();
                }
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                drawingContext.PushOpacity(Feedback.Opacity);
                drawingContext.DrawRectangle(new VisualBrush(Feedback), null, new Rect(position, Feedback.RenderSize));
                drawingContext.Pop();
            }
        }
    }
}
