/*
 * Wraps a list of the subtype S so it can be used as an IList<T> or a non-generic IList,
 * forwarding every read and write to the source list without keeping a copy. The T-typed and
 * object-typed members convert incoming items with an as-cast to S and then call the public S
 * members, which are the only ones that touch the list. A null argument becomes default(S), which
 * is null because S is a class. When the source raises CollectionChanged, the event comes through
 * the weak handler object to OnCollectionChanged, which raises it again with this converter as
 * sender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace MineTro.Utils.Collections.Generic
{
    /// <summary>
    /// Generic list converter class.
    /// It converts an <see cref="IList{S}" /> to an <see cref="IList{T}" />.
    /// This can be used when the compiler can't determine that a list
    /// can be used as <c>IList{T}</c>.
    /// </summary>
    /// <typeparam name="S">Type parameter of the source list.</typeparam>
    /// <typeparam name="T">Target list parameter type.</typeparam>
    public class ListConverter<S,T> : IListConverter<T>, IList<T>, IList, INotifyCollectionChanged, IDisposable
        where S : class, T
        where T : class
    {
        /// <summary>
        /// The only storage, so changes made directly to the source list show up here at once.
        /// </summary>
        IList<S>                        list;
        /// <summary>
        /// Set only when the source implements INotifyCollectionChanged; Dispose uses it to
        /// unsubscribe.
        /// </summary>
        WeakEventHandler<ListConverter<S,T>, NotifyCollectionChangedEventArgs>  weakHandler;
        /// <summary>
        /// Backing delegate for the CollectionChanged event, replaced only through the
        /// compare-exchange loops in its accessors.
        /// </summary>
        NotifyCollectionChangedEventHandler     collectionChanged;
        
        /// <summary>
        /// Initializes the <see cref="ListConverter{S,T}" /> 
        /// </summary>
        /// <param name="list">Source list</param>
        /// <exception cref="ArgumentNullException"><paramref name="list"/> is null.</exception>
        public ListConverter(IList<S> list)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            
            this.list = list;
            
            INotifyCollectionChanged    notify = list as INotifyCollectionChanged;
            if (notify != null)
            {
                // The handler object receives this converter, a factory that turns a converter
                // into a delegate calling its OnCollectionChanged, and an action that removes a
                // handler from a given source; the lambdas take the converter as a parameter
                // rather than capturing this.
                weakHandler = new WeakEventHandler<ListConverter<S,T>, NotifyCollectionChangedEventArgs>(this, (c) => (s,e) => c.OnCollectionChanged(s,e), (c,h) => ((INotifyCollectionChanged)c).CollectionChanged -= h.HandleEvent);
                notify.CollectionChanged += weakHandler.HandleEvent;
            }
        }
        
        /// <summary>
        /// Raises the source's event again with this converter as sender and the original arguments
        /// unchanged, and does nothing when there are no subscribers.
        /// </summary>
        void OnCollectionChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventHandler handler = collectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        
        /// <summary>
        /// Returns the strongly typed SourceList through the non-generic interface member.
        /// </summary>
        System.Collections.IEnumerable IListConverter<T>.SourceList
        {
            get {
                return SourceList;
            }
        }
        
        public IList<S> SourceList
        {
            get {
                return list;
            }
        }
        
        int IList<T>.IndexOf(T item)
        {
            // An item that is not an S cannot be in the list, so -1 is returned instead of
            // throwing.
            S   s = item as S;
            if (s == null && item != null)
                return -1;
            return this.IndexOf(s);
        }
        
        public int IndexOf(S item)
        {
            return list.IndexOf(item);
        }
        
        void IList<T>.Insert(int index, T item)
        {
            // A null item inserts a null entry, as Add and the indexer setter store one.
            if (item == null) {
                this.Insert(index, default(S));
                return;
            }
            
            S   s = item as S;
            if (s == null)
                throw new ArgumentException(string.Format("Item is not of type {0}.", typeof(S)));
            
            Insert(index, s);
        }

        public void Insert(int index, S item)
        {
            list.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        T IList<T>.this[int index] {
            get {
                // Reads through the S indexer; the cast to T always succeeds because S derives
                // from T.
                return (T)this[index];
            }
            set {
                // Value can be null if type is nullable
                if (value == null)
                {
                    // default(S) is null because S is constrained to a class.
                    this[index] = default(S);
                    return;
                }
                
                S   v = value as S;
                if (v == null)
                    throw new ArgumentException(string.Format("Value of type {0} is not supported. Value should be of type {0}.", typeof(S)));
                
                this[index] = v;
            }
        }
        
        public S this[int index] {
            get {
                return list[index];
            }
            set {
                list[index] = value;
            }
        }
        
        void ICollection<T>.Add(T item)
        {
            // Value can be null if type is nullable
            if (item == null) {
                // Null adds a null entry rather than being rejected.
                this.Add(default(S));
                return;
            }
            S   s = item as S;
            if (s == null)
                throw new ArgumentException(string.Format("Item is not of type {0}.", typeof(S)));
            
            this.Add(s);
        }

        public void Add(S item)
        {
            list.Add(item);
        }

        public void Clear()
        {
            list.Clear();
        }

        bool ICollection<T>.Contains(T item)
        {
            // Value can be null if type is nullable
            if (item == null)
                return Contains(default(S));
            // An item of the wrong type throws here, whereas Remove returns false for the same
            // input.
            S   s = item as S;
            if (s == null)
                throw new ArgumentException(string.Format("Item is not of type {0}.", typeof(S)));
            return this.Contains(s);
        }

        public bool Contains(S item)
        {
            return list.Contains(item);
        }

        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            if (array == null)
                throw new ArgumentNullException("array");
            if (arrayIndex < 0)
                throw new ArgumentOutOfRangeException("arrayIndex");
            // Requires room for the whole list; for example, Count 3 and arrayIndex 2 need an
            // array length of at least 5.
            if (arrayIndex + list.Count > array.Length)
                throw new ArgumentOutOfRangeException("arrayIndex");
            
            for (int i = 0; i < list.Count; ++i) {
                // Each S is stored into the T array without a cast because S derives from T.
                array[arrayIndex++] = list[i];
            }
        }

        public void CopyTo(S[] array, int arrayIndex)
        {
            this.list.CopyTo(array, arrayIndex);
        }
        
        public S[] ToArray()
        {
            // Sized from Count and filled by the S-typed CopyTo, which hands the work to the
            // source list's own CopyTo.
            S[] array = new S[Count];
            this.CopyTo(array, 0);
            return array;
        }

        public int Count {
            get {
                return list.Count;
            }
        }

        public bool IsReadOnly {
            get {
                return list.IsReadOnly;
            }
        }
        
        bool ICollection<T>.Remove(T item)
        {
            // Value can be null if type is nullable
            if (item == null)
                return Remove(default(S));
            
            S   s = item as S;
            // An item that is not an S cannot be in the list, so the method reports false instead
            // of throwing.
            if (s == null)
                return false;
            return this.Remove(s);
        }

        public bool Remove(S item)
        {
            return list.Remove(item);
        }
        
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            // Wraps the source enumerator lazily and yields each S as T; the using block disposes
            // it when iteration ends or the caller stops early.
            using (IEnumerator<S>   e = GetEnumerator()) {
                while (e.MoveNext()) {
                    S current = e.Current;
                    yield return current;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        
        public IEnumerator<S> GetEnumerator()
        {
            return list.GetEnumerator();
        }
        
        int IList.Add(object value)
        {
            // Null maps to a null item, while a non-null value of another type fails the as-cast;
            // the check below tells these two cases apart.
            S item = (value == null ? default(S) : value as S);
            if (item == null && value != null)
                throw new ArgumentException(string.Format("Value of type {0} is not supported. Value should be of type {0}.", typeof(S)));
            this.Add(item);
            // Assumes Add appended at the end; for example, a list of 4 grows to 5 and 4 is
            // returned.
            return this.Count - 1;
        }
        
        bool IList.Contains(object value)
        {
            S item = (value == null ? default(S) : value as S);
            if (item == null && value != null)
                throw new ArgumentException(string.Format("Item is not of type {0}.", typeof(S)));
            return this.Contains(item);
        }
        
        int IList.IndexOf(object value)
        {
            S item = (value == null ? default(S) : value as S);
            if (item == null && value != null)
                throw new ArgumentException(string.Format("Item is not of type {0}.", typeof(S)));
            return this.IndexOf(item);
        }
        
        void IList.Insert(int index, object value)
        {
            S item = (value == null ? default(S) : value as S);
            if (item == null && value != null)
                throw new ArgumentException(string.Format("Item is not of type {0}.", typeof(S)));
            this.Insert(index, item);
        }
        
        bool IList.IsFixedSize {
            get {
                // Returns false when the source is not a non-generic IList, since it then offers
                // no fixed-size flag.
                return (list is IList && ((IList)list).IsFixedSize);
            }
        }
        
        void IList.Remove(object value)
        {
            S item = (value == null ? default(S) : value as S);
            // A value of the wrong type is skipped silently because IList.Remove has no result to
            // report.
            if (item != null || value == null)
                this.Remove(item);
        }

        object IList.this[int index] {
            get {
                return this[index];
            }
            set {
                if (value == null)
                {
                    this[index] = default(S);
                    return;
                }
                // Cast to S
                S s = value as S;
                if (s == null)
                    throw new ArgumentException(string.Format("Value of type {0} is not supported. Value should be of type {0}.", typeof(S)));
                
                this[index] = s;
            }
        }
        
        void ICollection.CopyTo(Array array, int index)
        {
            if (array == null)
                throw new ArgumentNullException("array");
            if (index < 0)
                throw new ArgumentOutOfRangeException("index");
            if (index + this.list.Count > array.Length)
                throw new ArgumentOutOfRangeException("index");
            
            // Copying to a typed S[] first lets Array.Copy place the items into any array whose
            // element type accepts S, such as object[] or T[]; an incompatible element type makes
            // Array.Copy throw.
            S[] copy = this.ToArray();
            Array.Copy(copy, 0, array, index, copy.Length);
        }

        bool ICollection.IsSynchronized {
            get {
                // The wrapper adds no locking of its own.
                return false;
            }
        }
        
        object ICollection.SyncRoot {
            get {
                // Returns the converter itself, not the source list.
                return this;
            }
        }
        
        public event NotifyCollectionChangedEventHandler CollectionChanged {
            add {
                NotifyCollectionChangedEventHandler h = collectionChanged;
                NotifyCollectionChangedEventHandler h2;
                // Combines the new handler with the current delegate and stores the result only if
                // the field still holds that delegate; otherwise it retries with the value another
                // thread stored.
                do {
                    h2 = h;
                    NotifyCollectionChangedEventHandler target = (NotifyCollectionChangedEventHandler)Delegate.Combine(h2, value);
                    h = System.Threading.Interlocked.CompareExchange(ref collectionChanged, target, h2);
                } while (h != h2);
            }
            remove {
                NotifyCollectionChangedEventHandler h = collectionChanged;
                NotifyCollectionChangedEventHandler h2;
                do {
                    h2 = h;
                    // Uses the same retry loop as add, with Delegate.Remove; removing a handler
                    // that was never added leaves the invocation list unchanged.
                    NotifyCollectionChangedEventHandler target = (NotifyCollectionChangedEventHandler)Delegate.Remove(h2, value);
                    h = System.Threading.Interlocked.CompareExchange(ref collectionChanged, target, h2);
                } while (h != h2);
            }
        }

        public void Dispose()
        {
            // Drops all subscribers, so nothing is raised again even if the source keeps raising
            // events.
            collectionChanged = null;
            
            // Detaches the handler added in the constructor; the type test matches the one made
            // there, so weakHandler is set whenever this branch runs.
            if (list != null && list is INotifyCollectionChanged)
                ((INotifyCollectionChanged)list).CollectionChanged -= weakHandler.HandleEvent;
        }
    }
}
