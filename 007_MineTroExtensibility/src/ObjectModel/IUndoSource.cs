/*
 * Lets model objects open a named undo group and register undo steps as Action delegates.
 */
using System;


namespace MineTro.Extensibility.ObjectModel
{
  public interface IUndoSource
  {
    IUndoGroup BeginUndoGroup(string name);
    void AddUndoAction(Action action);
  }
}
