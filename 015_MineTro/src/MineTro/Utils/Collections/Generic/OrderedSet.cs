/*
 * A sorted set built on TreeSet whose items stay ordered by a comparison and are stored in a
 * red-black tree. Constructors given a comparison pass it to the base; the others use the base's
 * parameterless constructor. Seed items are then added one at a time.
 */
using System;
using System.Collections.Generic;

namespace MineTro.Utils.Collections.Generic
{
    public class OrderedSet<T>
        : TreeSet<T>
    {
        public OrderedSet()
            : base()
        { }

        public OrderedSet(params T[] items)
        {
            foreach (T item in items)
                this.Add(item);
        }

        public OrderedSet(IEnumerable<T> items)
        {
            foreach (T item in items)
                this.Add(item);
        }

        public OrderedSet(Comparison<T> comparer)
            : base(comparer)
        { }

        public OrderedSet(Comparison<T> comparer, params T[] items)
            : base(comparer)
        {
            foreach (T item in items)
                this.Add(item);
        }

        public OrderedSet(Comparison<T> comparer, IEnumerable<T> items)
            : base(comparer)
        {
            foreach (T item in items)
                this.Add(item);
        }

        /// <summary>
        /// Supplies the backing SortedTree: a red-black tree ordered by the given comparison.
        /// </summary>
        internal override SortedTree<T> CreateTree(Comparison<T> cmp)
        {
            return new RedBlackSet<T>(cmp);
        }

    }
}
