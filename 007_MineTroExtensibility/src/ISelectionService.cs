/*
 * Tracks selection at two levels, maps and topic nodes, each with its own read-only sequence and
 * change event. Select has one overload per level: a sequence of nodes or a single map.
 */
#region

using System;
using System.Collections.Generic;

using MineTro.Extensibility.ObjectModel;

#endregion

namespace MineTro.Extensibility {
    public interface ISelectionService {
        IEnumerable<IMap> SelectedMaps { get; }
        event EventHandler SelectedMapsChanged;
        IEnumerable<ITopicNode> SelectedTopicNodes { get; }
        event EventHandler SelectedTopicNodesChanged;
        void Select(IEnumerable<ITopicNode> nodes);
        void Select(IMap map);
    }
}
