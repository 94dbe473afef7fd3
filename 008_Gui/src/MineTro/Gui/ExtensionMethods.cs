/*
 * Extension methods that read the current selection from an IApplicationContext. Each one checks
 * for a null context or a null Selection first.
 */
using System.Collections.Generic;
using System.Linq;

using MineTro.Extensibility;
using MineTro.Data;
namespace MineTro.Gui
{
    using MineTro.Extensibility.ObjectModel;

    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns false when the context or its selection is null, and true only when the
        /// selection holds at least one topic node.
        /// </summary>
        public static bool HasSelectedTopics(this IApplicationContext context)
        {
            if (context != null && context.Selection != null)
            {
                return !context.Selection.SelectedTopicNodes.IsEmpty();
            }

            return false;
        }

        public static Map GetSelectedMap(this IApplicationContext context)
        {
            if (context != null && context.Selection != null)
            {
                // Only the first selected map is used. An empty selection, or a first item that is
                // not a Map, gives null.
                return context.Selection.SelectedMaps.FirstOrDefault() as Map;
            }

            return null;
        }

        public static IEnumerable<TopicNode> GetSelectedTopics(this IApplicationContext context)
        {
            if (context != null && context.Selection != null)
            {
                // Gives null rather than an empty sequence when nothing can be read, so callers
                // must check. Cast throws during enumeration if any node is not a TopicNode.
                return context.Selection.SelectedTopicNodes.Cast<TopicNode>();
            }

            return null;
        }
    }
}
