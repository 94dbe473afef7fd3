using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace MineTro.Utils.Data
{
    /// <summary>
    /// An observable collection that any thread may change: each change runs on the thread that
    /// created the collection, where its bound views listen.
    /// </summary>
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public void AddRange(IEnumerable<T> items)
        {
            Run(() =>
            {
                foreach (var item in items)
                    Add(item);
            });
        }

        protected override void InsertItem(int index, T item)
        {
            Run(() => base.InsertItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            Run(() => base.RemoveItem(index));
        }

        protected override void SetItem(int index, T item)
        {
            Run(() => base.SetItem(index, item));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            Run(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void ClearItems()
        {
            Run(() => base.ClearItems());
        }

        private void Run(Action action)
        {
            if (_dispatcher.CheckAccess())
                action();
            else
                _dispatcher.Invoke(action);
        }
    }
}
