using System.Windows;

namespace MineTro.Wpf.Gestures
{
    /// <summary>
    /// A mouse gesture on a target element. <see cref="Initialize"/> runs once the target is
    /// loaded, when its parents (such as its ScrollViewer) can be found.
    /// </summary>
    public abstract class GestureBase
    {
        protected readonly FrameworkElement _target;

        protected GestureBase(FrameworkElement target)
        {
            _target = target;
            if (target.IsLoaded)
                Initialize();
            else
                target.Loaded += Target_Loaded;
        }

        private void Target_Loaded(object sender, RoutedEventArgs e)
        {
            _target.Loaded -= Target_Loaded;
            Initialize();
        }

        protected abstract void Initialize();
    }
}
