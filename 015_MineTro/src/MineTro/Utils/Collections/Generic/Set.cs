/*
 * Stores distinct non-null items as keys of a dictionary that maps each item to itself, so
 * membership, adding and removing go through its hashing and equality. Adding an item equal to one
 * already present leaves Count unchanged. Every Add overload and AddRange funnels into the
 * single-item Add. Enumeration, ToArray and CopyTo all read the key collection, so they share one
 * order, which the dictionary does not define.
 */
using System;
using System.Collections.Generic;

namespace MineTro.Utils.Collections.Generic {
    /// <summary>
    /// a canonical set without null element
    /// </summary>
    public class Set<T> : ICollection<T> {

        private Dictionary<T, T> d = new Dictionary<T, T>();

        public Set() { }
        public Set(params T[] items) {
            // The constructors skip Add's null check; the dictionary itself rejects a null key.
            foreach (T t in items) d[t] = t;
        }
        public Set(IEnumerable<T> items)
        {
            foreach (T t in items) d[t] = t;
        }

        /// <summary>
        /// 加一項
        /// </summary>
        /// <param name="item"></param>
        public void Add(T item) {
            if (item == null) throw new ArgumentNullException();
            d[item] = item;
        }

        /// <summary>
        /// 加多項
        /// </summary>
        /// <param name="items"></param>
        public void AddRange(IEnumerable<T> items) {
            foreach (T t in items)
                Add(t);
        }


        /// <summary>
        /// 加多項
        /// </summary>
        /// <param name="items"></param>
        public void Add(params T[] items) {
            AddRange(items);
        }

        /// <summary>
        /// 加多項
        /// </summary>
        /// <param name="items"></param>
        public void Add(IEnumerable<T> items) {
            foreach(T t in items)
                Add(t);
        }

        /// <summary>
        /// 用數組形式返回全部項目
        /// </summary>
        /// <returns></returns>
        public T[] ToArray()
        {
            // The array is sized from Count before enumerating, so the set must not change while
            // it is filled.
            T[] r = new T[Count];
            int i = 0;
            foreach (T t in this)
                r[i++] = t;
            return r;
        }


        public void Clear() {
            d.Clear();
        }

        public bool Contains(T item) {
            return d.ContainsKey(item);
        }

        /// <summary>
        /// 將所有項目拷貝到一個array上
        /// </summary>
        /// <param name="array">一個array</param>
        /// <param name="arrayIndex">arrayIndex</param>
        public void CopyTo(T[] array, int arrayIndex) {
            // Throws if the array lacks room for Count items after arrayIndex.
            d.Keys.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// 多少項目
        /// </summary>
        public int Count {
            get { return d.Count; }
        }

        public bool IsReadOnly {
            get { return false; }
        }

        /// <summary>
        /// 移除一個項目
        /// </summary>
        /// <param name="item">any item</param>
        /// <returns>如果成功</returns>
        public bool Remove(T item) {
            // Returns false when the item is absent.
            return d.Remove(item);
        }

        public IEnumerator<T> GetEnumerator() {
            return d.Keys.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
