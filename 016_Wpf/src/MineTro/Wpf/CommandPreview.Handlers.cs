using System.Windows;
using System.Windows.Input;

namespace MineTro.Wpf
{
    public partial class CommandPreview
    {
        /// <summary>
        /// Connects an element whose IsPreview is set: pointing at it starts the preview, leaving
        /// or hiding it cancels the preview, and releasing the left button on it keeps the change.
        /// </summary>
        static void OnSetCommandCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null)
                return;

            element.MouseEnter -= OnElementFocus;
            element.MouseLeave -= OnElementLeave;
            element.IsVisibleChanged -= OnElementVisible;
            element.RemoveHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(OnElementMouseEnter));
            if ((bool)e.NewValue)
            {
                element.MouseEnter += OnElementFocus;
                element.MouseLeave += OnElementLeave;
                element.IsVisibleChanged += OnElementVisible;
                element.AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(OnElementMouseEnter), true);
            }
        }
    }
}
