using System;

namespace MineTro.Extensibility.ObjectModel
{
  /// <summary>
  /// A group of undo actions opened by <see cref="IUndoSource.BeginUndoGroup"/>; disposing it
  /// closes the group, so that one undo step takes back all its actions.
  /// </summary>
  public interface IUndoGroup : IDisposable
  {
  }
}
