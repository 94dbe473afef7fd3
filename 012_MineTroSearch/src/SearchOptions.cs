using System;

namespace MineTro.Search
{
    /*
     * SearchOptions
     * How the search term is matched.
     */
    [Flags]
    public enum SearchOptions
    {
        None = 0,
        MatchCase = 1
    }
}
