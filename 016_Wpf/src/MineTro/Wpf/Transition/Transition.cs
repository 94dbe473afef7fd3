using System.Windows;
using System.Windows.Controls;

namespace MineTro.Wpf.Transition
{
    /// <summary>
    /// Animates a <see cref="TransitionPresenter"/> from its old content to its new content. This
    /// base ends at once; subclasses animate and call <see cref="EndTransition"/> when done.
    /// </summary>
    public abstract class Transition : DependencyObject
    {
        protected internal virtual void BeginTransition(TransitionPresenter transitionElement, ContentPresenter oldContent, ContentPresenter newContent)
        {
            EndTransition(transitionElement, oldContent, newContent);
        }

        /// <summary>
        /// Lets the presenter drop the old content and what the transition added.
        /// </summary>
        protected void EndTransition(TransitionPresenter transitionElement, ContentPresenter oldContent, ContentPresenter newContent)
        {
            transitionElement.OnTransitionCompleted(oldContent, newContent);
        }
    }
}
