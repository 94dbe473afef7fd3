/*
 * Root of the object model: holds maps and topics, looks up a topic node by string id, and accepts
 * new maps.
 */
#region

using System.Collections.Generic;

#endregion

namespace MineTro.Extensibility.ObjectModel {
    public interface IDocument : IBaseObject, IAttachedPropertyStore, IUndoSource {
        IEnumerable<IMap> Maps { get; }
        IEnumerable<ITopic> Topics { get; }
        ITopicNode GetTopicNode(string id);
        void AddMap(IMap map);
    }
}
