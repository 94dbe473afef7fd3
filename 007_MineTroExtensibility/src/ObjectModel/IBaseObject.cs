/*
 * Common base for document, map, topic and topic node. Each of these also stores attached
 * properties and takes undo groups, and exposes topic node add and remove events in Can, -ing and
 * -ed forms, plus TopicChanged.
 */
using System;

namespace MineTro.Extensibility.ObjectModel
{
  public interface IBaseObject : IAttachedPropertyStore, IUndoSource
  {
    /// <summary>
    /// Every model object links back to its owning document.
    /// </summary>
    IDocument Document { get; }

    event EventHandler<CanExcuteTopicNodeEventArgs> CanAddTopicNode;
    event EventHandler<CanExcuteTopicNodeEventArgs> TopicNodeAdding;
    event EventHandler<TopicNodeEventArgs> TopicNodeAdded;
    event EventHandler<CanExcuteTopicNodeEventArgs> CanRemoveTopicNode;
    event EventHandler<CanExcuteTopicNodeEventArgs> TopicNodeRemoving;
    event EventHandler<TopicNodeRemovedEventArgs> TopicNodeRemoved;
    event EventHandler<TopicNodeEventArgs> TopicChanged;
  }
}
