using System;
using System.Collections.Generic;

namespace MineTro.Utils
{
    /// <summary>
    /// A group of undo actions that are undone and redone together. <see cref="UndoManager.BeginGroup(string)"/>
    /// hands one out; disposing it ends the group.
    /// </summary>
    public class UndoManagerGroup : IDisposable
    {
        private readonly UndoManager _manager;
        private readonly List<Action> _actions = new List<Action>();
        private bool _disposed;

        internal UndoManagerGroup(UndoManager manager, string name)
        {
            _manager = manager;
            Name = name;
        }

        public string Name { get; private set; }

        internal List<Action> Actions
        {
            get { return _actions; }
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _manager.EndGroup(this);
        }
    }
}
