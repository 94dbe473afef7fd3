/*
 * Topic content with a string id and plain text that can be edited.
 */
namespace MineTro.Extensibility.ObjectModel {
    public interface ITopic : IBaseObject, IAttachedPropertyStore, IUndoSource {
        string Id { get; }
        string PlainText { get; set; }
    }
}
