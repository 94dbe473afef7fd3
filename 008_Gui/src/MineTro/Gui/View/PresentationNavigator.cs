using System.Linq;
using MineTro.Data;

namespace MineTro.Gui.View
{
    /// <summary>
    /// Walks the presentation of the shown map: the topic or slide being presented, and the end of editing
    /// a slide or of the presentation.
    /// </summary>
    public class PresentationNavigator
    {
        private readonly DocumentView _documentView;

        public PresentationNavigator(DocumentView documentView)
        {
            _documentView = documentView;
        }

        public TopicNode CurrentPresentationNode
        {
            get
            {
                var view = _documentView.SelectedView;
                return view == null || view.CurrentPresentationNodes == null ? null : view.CurrentPresentationNodes.FirstOrDefault();
            }
            set
            {
                var view = _documentView.SelectedView;
                if (view == null)
                    return;

                if (value == null)
                    view.ClearCurrentPresentationNode();
                else
                    view.PresentNodes(new[] { value }, true);
            }
        }

        public void ShowSlide(PresentationSlide slide)
        {
            var view = _documentView.SelectedView;
            if (slide == null || view == null || view.Map == null)
                return;

            _documentView.Document.View.CurrentPresentationSlide = slide;
            if (view.IsPresentationMode && slide == _documentView.Document.WelcomeScreenSlide)
                _documentView.ShowOutro();
            else
                _documentView.StopOutro(false);
            TopicNode[] nodes = slide.TopicNodeIds.Select(id => view.Map.GetTopicNodeWithIdOrDefault(id)).Where(node => node != null).ToArray();
            view.PresentNodes(nodes, false, slide.ZoomSetting);
        }

        public void EndEditSlide()
        {
            if (_documentView.Document != null)
                _documentView.Document.View.CurrentEditingSlide = null;
        }

        /// <summary>
        /// Ends the presentation through the window that runs it.
        /// </summary>
        public void StopPresentation()
        {
            PresentationCommands.ExitPresentation.Execute(null, _documentView);
        }
    }
}
