namespace MineTro.Utils {

    /// <summary>
    /// Represents a source of undo and redo actions.
    /// </summary>
    public interface IUndoSource {

        /// <summary>
        /// Gets the undo manager (stack of undo and redo actions).
        /// </summary>
        UndoManager UndoManager { get; }
    }
}
