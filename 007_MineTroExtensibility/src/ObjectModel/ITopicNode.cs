/*
 * A node in a map's tree that links to its map, its parent and its topic content, and lists its
 * subtopics. It can be added, removed, expanded or given a built-in style. Boolean flags separate
 * kinds of node such as callouts, floating topics, boundaries and link lines.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace MineTro.Extensibility.ObjectModel {
    public interface ITopicNode : IBaseObject, IAttachedPropertyStore, IUndoSource {
        string Id { get; }
        IEnumerable<ITopicNode> SubTopics { get; }
        bool IsDefaultTopicType { get; }
        bool IsCallout { get; }
        bool IsFloatingTopic { get; }
        bool IsShape { get; }
        bool IsBoundary { get; }
        bool IsLinkLine { get; }
        bool IsImplicit { get; }

        IMap Map { get; }
        ITopicNode Parent { get; }
        ITopic Topic { get; }

        event EventHandler TopicChanged;

        void AddTopicNode(ITopicNode node);
        void Remove();

        bool IsExpanded { get; set; }

        int Level { get; }
        bool IsDescendantOf(ITopicNode node);
        /// <summary>
        /// FindAncestor and GetTopicNodes take a Predicate, so callers pick nodes by their
        /// properties rather than by concrete node types.
        /// </summary>
        ITopicNode FindAncestor(Predicate<ITopicNode> filter);
        IEnumerable<ITopicNode> GetTopicNodes(Predicate<ITopicNode> filter, bool includeSelf, bool recursive, bool stopRecursionOnMatch);
        void SetStyle(InbuiltStyles style);
    }
}
