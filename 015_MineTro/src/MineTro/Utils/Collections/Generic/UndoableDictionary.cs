using System;
using System.Collections;
using System.Collections.Generic;

namespace MineTro.Utils.Collections.Generic
{
    /// <summary>
    /// A dictionary that registers the undo of each change with the undo manager of its undo source.
    /// </summary>
    public class UndoableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IUndoSource
    {
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

        public UndoableDictionary(IUndoSource undoSource)
        {
            UndoSource = undoSource;
        }

        protected IUndoSource UndoSource { get; set; }

        UndoManager IUndoSource.UndoManager
        {
            get { return UndoSource == null ? null : UndoSource.UndoManager; }
        }

        public virtual TValue this[TKey key]
        {
            get { return _items[key]; }
            set
            {
                TValue old;
                bool had = _items.TryGetValue(key, out old);
                _items[key] = value;
                UndoManager.Add(this, () => { if (had) this[key] = old; else Remove(key); });
                OnValueChanged(key);
            }
        }

        /// <summary>
        /// Called after the value of the key was set or removed.
        /// </summary>
        protected virtual void OnValueChanged(TKey key)
        {
        }

        public void Add(TKey key, TValue value)
        {
            if (_items.ContainsKey(key))
                throw new ArgumentException("An item with the same key has already been added.");
            this[key] = value;
        }

        public virtual bool Remove(TKey key)
        {
            TValue old;
            if (!_items.TryGetValue(key, out old))
                return false;
            _items.Remove(key);
            UndoManager.Add(this, () => this[key] = old);
            OnValueChanged(key);
            return true;
        }

        public virtual void Clear()
        {
            using (UndoManager.BeginGroup(this))
            {
                foreach (var key in new List<TKey>(_items.Keys))
                    Remove(key);
            }
        }

        public bool ContainsKey(TKey key)
        {
            return _items.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _items.TryGetValue(key, out value);
        }

        public ICollection<TKey> Keys
        {
            get { return _items.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return _items.Values; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly
        {
            get { return false; }
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_items).Contains(item);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)_items).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_items).Contains(item) && Remove(item.Key);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
