using MineTro.Utils;

namespace MineTro.Data.Styles
{
    /// <summary>
    /// Sets how a topic lays out its subtopics.
    /// </summary>
    public class LayoutModeStyle
    {
        public static readonly LayoutModeStyle Instance = new LayoutModeStyle();

        public void SetLayoutMode(TopicNode topicNode, LayoutMode mode)
        {
            using (UndoManager.BeginGroup(topicNode))
                topicNode.View.TopicNodeStyle.LayoutStyle.LayoutMode = mode;
        }
    }
}
