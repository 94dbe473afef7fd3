/*
 * Merges several filters into one: filters are kept in a list, and both enumerations walk it in
 * registration order, lazily concatenating each filter's output. TextChunk pairs a reader with its
 * category.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MineTro.Search
{
    public class TextChunk
    {
        System.IO.TextReader TheText;
        SearchCategory TheCategory;
        public System.IO.TextReader Text
        {
            get
            {
                return this.TheText;
            }
            set
            {
                this.TheText = value;
            }
        }
        public SearchCategory Category
        {
            get
            {
                return this.TheCategory;
            }
            set
            {
                this.TheCategory = value;
            }
        }
    }

    public class CombinedFilter : IFilter
    {
        /// <summary>
        /// Each filter appears once, in the order added.
        /// </summary>
        List<IFilter> Filters = new List<IFilter>();

        /// <summary>
        /// A filter already present, by Equals, is skipped, so its chunks are never yielded twice.
        /// </summary>
        public void Register(IFilter filter)
        {
            if (!this.Filters.Contains(filter))
                this.Filters.Add(filter);
        }

        public void Unregister(IFilter filter)
        {
            if (this.Filters.Contains(filter))
                this.Filters.Remove(filter);
        }

        /// <summary>
        /// Deferred: no filter is queried until enumeration starts, and registering or
        /// unregistering mid-enumeration makes the list enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerable<TextChunk> GetTextChunks(FilterOptions options)
        {
            foreach (IFilter i in this.Filters)
            {
                foreach (TextChunk t in i.GetTextChunks(options))
                    yield return t;
            }
        }

        /// <summary>
        /// Yields only the children that registered filters report, not the registered filters
        /// themselves.
        /// </summary>
        public IEnumerable<IFilter> GetChildFilters(FilterOptions options)
        {
            foreach (IFilter i in this.Filters)
            {
                foreach (IFilter f in i.GetChildFilters(options))
                    yield return f;
            }
        }

        public event EventHandler FilterTextChanged;
    }
}
