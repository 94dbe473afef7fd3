using System;

namespace MineTro.Utils
{
    /// <summary>
    /// An undo action made from a plain delegate, for <see cref="UndoManager.Add(SimpleAction)"/>.
    /// </summary>
    public class SimpleAction
    {
        public SimpleAction(Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            Action = action;
        }

        public Action Action { get; private set; }
    }
}
