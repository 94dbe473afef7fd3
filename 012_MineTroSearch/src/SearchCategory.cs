namespace MineTro.Search
{
    /*
     * SearchCategory
     * The kind of text a chunk holds. The parts name the two kinds in several ways; each name of
     * one kind has the same value, so a hit found as Topic is also a hit of Topics.
     */
    public enum SearchCategory
    {
        Topic = 0,
        Topics = Topic,
        Note = 1,
        Notes = Note,
        Description = Note
    }
}
