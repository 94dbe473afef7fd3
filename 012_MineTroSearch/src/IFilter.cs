using System;
using System.Collections.Generic;

namespace MineTro.Search
{
    /*
     * IFilter
     * A searchable source: it hands out its own text in chunks and the filters below it, and tells
     * when its text changes so that a search can be run again on it.
     */
    public interface IFilter
    {
        IEnumerable<TextChunk> GetTextChunks(FilterOptions options);

        IEnumerable<IFilter> GetChildFilters(FilterOptions options);

        event EventHandler FilterTextChanged;
    }
}
