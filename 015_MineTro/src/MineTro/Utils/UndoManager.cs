using System;
using System.Collections.Generic;

namespace MineTro.Utils
{
    /// <summary>
    /// Stack of undo and redo actions. Actions added while a group is open are undone together;
    /// the actions that run during an undo register their own reverse, which becomes the redo.
    /// </summary>
    public class UndoManager : IUndoSource
    {
        private readonly List<UndoManagerGroup> _undos = new List<UndoManagerGroup>();
        private readonly List<UndoManagerGroup> _redos = new List<UndoManagerGroup>();
        private UndoManagerGroup _openGroup;
        private UndoManagerGroup _recording;
        private int _groupingLevel;
        private int _disabled;
        private bool _undoing;
        private bool _redoing;

        public event EventHandler Changed;

        UndoManager IUndoSource.UndoManager
        {
            get { return this; }
        }

        public IList<UndoManagerGroup> Undos
        {
            get { return _undos; }
        }

        public IList<UndoManagerGroup> Redos
        {
            get { return _redos; }
        }

        public bool CanUndo
        {
            get { return _undos.Count > 0; }
        }

        public bool CanRedo
        {
            get { return _redos.Count > 0; }
        }

        public bool IsUndoingOrRedoing
        {
            get { return _undoing || _redoing; }
        }

        public int GroupingLevel
        {
            get { return _groupingLevel; }
        }

        #region Groups
        public UndoManagerGroup BeginGroup()
        {
            return BeginGroup((string)null);
        }

        public UndoManagerGroup BeginGroup(string name)
        {
            var group = new UndoManagerGroup(this, name);
            _groupingLevel++;
            if (_groupingLevel == 1 && !IsUndoingOrRedoing)
                _openGroup = group;
            return group;
        }

        public void EndGroup()
        {
            if (_groupingLevel == 0)
                return;
            _groupingLevel--;
            if (_groupingLevel == 0 && _openGroup != null)
            {
                var group = _openGroup;
                _openGroup = null;
                if (group.Actions.Count > 0)
                    Commit(group);
            }
        }

        public void EndGroup(UndoManagerGroup group)
        {
            EndGroup();
        }

        public static UndoManagerGroup BeginGroup(IUndoSource source)
        {
            return BeginGroup(source, null);
        }

        public static UndoManagerGroup BeginGroup(IUndoSource source, string name)
        {
            var manager = source == null ? null : source.UndoManager;
            return manager == null ? null : manager.BeginGroup(name);
        }

        public static void EndGroup(IUndoSource source, UndoManagerGroup group)
        {
            var manager = source == null ? null : source.UndoManager;
            if (manager != null)
                manager.EndGroup(group);
        }

        /// <summary>
        /// Undoes the actions of the open group and forgets them; the group stays open.
        /// </summary>
        public void Rollback()
        {
            if (_openGroup == null)
                return;
            var actions = _openGroup.Actions.ToArray();
            _openGroup.Actions.Clear();
            _disabled++;
            _undoing = true;
            try
            {
                Run(actions);
            }
            finally
            {
                _undoing = false;
                _disabled--;
            }
        }
        #endregion

        #region Registration
        public void Add(Action action)
        {
            Add((string)null, action);
        }

        public void Add(SimpleAction action)
        {
            Add((string)null, action.Action);
        }

        public void Add(string name, Action action)
        {
            if (action == null || _disabled > 0)
                return;
            if (IsUndoingOrRedoing)
            {
                if (_recording != null)
                    _recording.Actions.Add(action);
            }
            else if (_openGroup != null)
                _openGroup.Actions.Add(action);
            else
            {
                var group = new UndoManagerGroup(this, name);
                group.Actions.Add(action);
                Commit(group);
            }
        }

        public static void Add(IUndoSource source, Action action)
        {
            Add(source, null, action);
        }

        public static void Add(IUndoSource source, SimpleAction action)
        {
            Add(source, null, action.Action);
        }

        public static void Add(IUndoSource source, string name, Action action)
        {
            var manager = source == null ? null : source.UndoManager;
            if (manager != null)
                manager.Add(name, action);
        }

        public void BeginDisableRegistration()
        {
            _disabled++;
        }

        public void EndDisableRegistration()
        {
            if (_disabled > 0)
                _disabled--;
        }

        /// <summary>
        /// Stops the registration of undo actions on the source's manager until the returned object is disposed.
        /// </summary>
        public static IDisposable DisableRegistrations(IUndoSource source)
        {
            var manager = source == null ? null : source.UndoManager;
            if (manager == null)
                return null;
            manager.BeginDisableRegistration();
            return new RegistrationBlock(manager);
        }

        private sealed class RegistrationBlock : IDisposable
        {
            private UndoManager _manager;

            public RegistrationBlock(UndoManager manager)
            {
                _manager = manager;
            }

            public void Dispose()
            {
                if (_manager != null)
                    _manager.EndDisableRegistration();
                _manager = null;
            }
        }
        #endregion

        #region Undo and redo
        public void Undo()
        {
            Replay(_undos, _redos, ref _undoing);
        }

        public void Redo()
        {
            Replay(_redos, _undos, ref _redoing);
        }

        public void Clear()
        {
            _undos.Clear();
            _redos.Clear();
            OnChanged();
        }

        private void Replay(List<UndoManagerGroup> from, List<UndoManagerGroup> to, ref bool flag)
        {
            if (from.Count == 0 || IsUndoingOrRedoing)
                return;
            var group = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            _recording = new UndoManagerGroup(this, group.Name);
            flag = true;
            try
            {
                Run(group.Actions.ToArray());
            }
            finally
            {
                flag = false;
                if (_recording.Actions.Count > 0)
                    to.Add(_recording);
                _recording = null;
            }
            OnChanged();
        }

        private static void Run(Action[] actions)
        {
            for (int i = actions.Length - 1; i >= 0; i--)
                actions[i]();
        }

        private void Commit(UndoManagerGroup group)
        {
            _undos.Add(group);
            _redos.Clear();
            OnChanged();
        }

        private void OnChanged()
        {
            var handler = Changed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        #endregion
    }
}
