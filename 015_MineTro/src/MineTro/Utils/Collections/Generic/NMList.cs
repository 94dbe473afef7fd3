using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace MineTro.Utils.Collections.Generic
{
    /// <summary>
    /// A list that announces every change, before and after, and registers the undo of each
    /// change with the undo manager of its owner.
    /// </summary>
    public class NMList<T> : Collection<T>, INotifyCollectionChanged
    {
        private readonly IUndoSource _owner;
        private bool _allowDuplicates = true;

        public NMList()
        {
        }

        public NMList(IUndoSource owner)
        {
            _owner = owner;
        }

        public NMList(IEnumerable<T> items)
            : this(items, null)
        {
        }

        /// <summary>
        /// Starts with the items, without events or undo.
        /// </summary>
        public NMList(IEnumerable<T> items, IUndoSource owner)
        {
            _owner = owner;
            if (items != null)
            {
                foreach (var item in items)
                    Items.Add(item);
            }
        }

        /// <summary>
        /// When false, adding an item that the list already holds leaves the list unchanged.
        /// </summary>
        public bool AllowDuplicates
        {
            get { return _allowDuplicates; }
            set { _allowDuplicates = value; }
        }

        public event EventHandler<ItemAddEventArgs> ItemAdding;
        public event EventHandler<GenericEventArgs<T>> ItemAdded;
        public event EventHandler<ItemCanExecuteEventArgs> ItemRemoving;
        public event EventHandler<GenericEventArgs<T>> ItemRemoved;
        public event EventHandler<ItemMovedEventArgs> ItemMoved;
        public event EventHandler ListChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public void AddRange(IEnumerable<T> items)
        {
            using (UndoManager.BeginGroup(_owner))
            {
                foreach (var item in items.ToList())
                    Add(item);
            }
        }

        public void MoveElement(int oldIndex, int newIndex)
        {
            if (oldIndex == newIndex)
                return;
            T item = this[oldIndex];
            Items.RemoveAt(oldIndex);
            Items.Insert(newIndex, item);
            UndoManager.Add(_owner, () => MoveElement(newIndex, oldIndex));
            ItemMoved.RaiseEvent(this, new ItemMovedEventArgs(item, oldIndex, newIndex));
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
        }

        /// <summary>
        /// Replaces the content of the list with the items.
        /// </summary>
        public void Set(params T[] items)
        {
            using (UndoManager.BeginGroup(_owner))
            {
                Clear();
                AddRange(items);
            }
        }

        public T[] ToArray()
        {
            return Items.ToArray();
        }

        /// <summary>
        /// Sorts the list, keeping the order of equal items.
        /// </summary>
        public void Sort(Comparison<T> comparison)
        {
            var sorted = Items.Select((item, index) => new { item, index }).OrderBy(x => x.item, Comparer<T>.Create(comparison)).ThenBy(x => x.index).Select(x => x.item).ToList();
            using (UndoManager.BeginGroup(_owner))
            {
                for (int i = 0; i < sorted.Count; i++)
                {
                    int from = i;
                    while (!EqualityComparer<T>.Default.Equals(Items[from], sorted[i]))
                        from++;
                    if (from != i)
                        MoveElement(from, i);
                }
            }
        }

        /// <summary>
        /// Sorts the list by swapping neighbours, in passes up and down the list, so that an
        /// almost sorted list takes few moves and equal items keep their order.
        /// </summary>
        public void CocktailSort(Comparison<T> comparison)
        {
            using (UndoManager.BeginGroup(_owner))
            {
                for (bool swapped = true; swapped; )
                {
                    swapped = false;
                    for (int i = 0; i < Count - 1; i++)
                    {
                        if (comparison(this[i], this[i + 1]) > 0) { MoveElement(i, i + 1); swapped = true; }
                    }
                    for (int i = Count - 2; i >= 0; i--)
                    {
                        if (comparison(this[i], this[i + 1]) > 0) { MoveElement(i, i + 1); swapped = true; }
                    }
                }
            }
        }

        protected override void InsertItem(int index, T item)
        {
            if (!AllowDuplicates && Contains(item))
                return;
            var adding = new ItemAddEventArgs(item);
            ItemAdding.RaiseEvent(this, adding);
            if (adding.Cancel)
                return;
            base.InsertItem(index, item);
            UndoManager.Add(_owner, () => Remove(item));
            ItemAdded.RaiseEvent(this, new GenericEventArgs<T>(item));
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            ItemRemoving.RaiseEvent(this, new ItemCanExecuteEventArgs(item));
            base.RemoveItem(index);
            UndoManager.Add(_owner, () => Insert(index, item));
            ItemRemoved.RaiseEvent(this, new GenericEventArgs<T>(item));
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void SetItem(int index, T item)
        {
            using (UndoManager.BeginGroup(_owner))
            {
                RemoveItem(index);
                InsertItem(index, item);
            }
        }

        protected override void ClearItems()
        {
            using (UndoManager.BeginGroup(_owner))
            {
                while (Count > 0)
                    RemoveItem(Count - 1);
            }
        }

        private void OnChanged(NotifyCollectionChangedEventArgs e)
        {
            var collectionChanged = CollectionChanged;
            if (collectionChanged != null)
                collectionChanged(this, e);
            ListChanged.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// The item about to be added; a handler sets Cancel, or throws, to refuse it.
        /// </summary>
        public class ItemAddingEventArgs : GenericEventArgs<T>
        {
            public ItemAddingEventArgs(T value)
                : base(value)
            {
            }

            public bool Cancel { get; set; }
        }

        public class ItemAddEventArgs : ItemAddingEventArgs
        {
            public ItemAddEventArgs(T value)
                : base(value)
            {
            }
        }

        /// <summary>
        /// The item about to be removed; a handler throws to refuse it.
        /// </summary>
        public class ItemCanExecuteEventArgs : GenericEventArgs<T>
        {
            public ItemCanExecuteEventArgs(T value)
                : base(value)
            {
            }
        }

        public class ItemMovedEventArgs : GenericEventArgs<T>
        {
            public ItemMovedEventArgs(T value, int oldIndex, int newIndex)
                : base(value)
            {
                OldIndex = oldIndex;
                NewIndex = newIndex;
            }

            public int OldIndex { get; private set; }
            public int NewIndex { get; private set; }
        }
    }
}
