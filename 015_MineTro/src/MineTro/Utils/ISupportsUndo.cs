/*
 * Lets a type expose its UndoManager; UndoAction is a bool-returning callback.
 */
namespace MineTro.Utils
{
    public interface ISupportsUndo
    {
        UndoManager UndoManager { get; }
    }

    public delegate bool UndoAction();
}
