using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace MineTro.Wpf.Transition
{
    /// <summary>
    /// Shows its content; when the content changes, the transition chosen by
    /// <see cref="TransitionSelector"/> (or else <see cref="Transition"/>) leads from the old
    /// content to the new one.
    /// </summary>
    [ContentProperty("Content")]
    public class TransitionPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(TransitionPresenter), new PropertyMetadata(null, (d, e) => ((TransitionPresenter)d).OnContentChanged(e.NewValue)));

        public static readonly DependencyProperty TransitionProperty =
            DependencyProperty.Register("Transition", typeof(Transition), typeof(TransitionPresenter));

        public static readonly DependencyProperty TransitionSelectorProperty =
            DependencyProperty.Register("TransitionSelector", typeof(TransitionSelector), typeof(TransitionPresenter));

        private readonly Grid children = new Grid();
        private ContentPresenter current;

        public TransitionPresenter()
        {
            AddVisualChild(children);
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public Transition Transition
        {
            get { return (Transition)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        public TransitionSelector TransitionSelector
        {
            get { return (TransitionSelector)GetValue(TransitionSelectorProperty); }
            set { SetValue(TransitionSelectorProperty, value); }
        }

        private void OnContentChanged(object content)
        {
            ContentPresenter old = current;
            current = new ContentPresenter { Content = content };
            children.Children.Add(current);
            if (old == null)
                return;

            Transition transition = TransitionSelector != null ? TransitionSelector.SelectTransition(old.Content, content) : null;
            transition = transition ?? Transition;
            if (transition == null || !IsLoaded)
                OnTransitionCompleted(old, current);
            else
                transition.BeginTransition(this, old, current);
        }

        /// <summary>
        /// Shows a visual of a running transition above the contents.
        /// </summary>
        internal void AddTransitionVisual(UIElement visual)
        {
            children.Children.Add(visual);
        }

        /// <summary>
        /// Drops the old content and every transition visual, keeping the newest content.
        /// </summary>
        internal void OnTransitionCompleted(ContentPresenter oldContent, ContentPresenter newContent)
        {
            for (int i = children.Children.Count - 1; i >= 0; i--)
            {
                if (children.Children[i] != current)
                    children.Children.RemoveAt(i);
            }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return children;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            children.Measure(availableSize);
            return children.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            children.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
