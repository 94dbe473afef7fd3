/*
 * A map in the document, rooted at one topic node, that can be removed.
 */
namespace MineTro.Extensibility.ObjectModel {
    public interface IMap : IBaseObject, IAttachedPropertyStore, IUndoSource {
        ITopicNode RootTopic { get; }
        void Remove();
    }
}
