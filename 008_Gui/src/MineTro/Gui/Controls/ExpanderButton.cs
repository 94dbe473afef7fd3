using System.Windows.Controls.Primitives;
using MineTro.Gui.View;

namespace MineTro.Gui.Controls
{
    /// <summary>
    /// The button on a topic that shows or hides its subtopics.
    /// </summary>
    public class ExpanderButton : ToggleButton
    {
        private readonly TopicNodeVisual _topicVisual;

        public ExpanderButton(TopicNodeVisual topicVisual)
        {
            _topicVisual = topicVisual;
            Focusable = false;
            IsChecked = !topicVisual.TopicNode.IsExpanded;
        }

        protected override void OnClick()
        {
            base.OnClick();
            _topicVisual.TopicNode.IsExpanded = IsChecked != true;
        }
    }
}
