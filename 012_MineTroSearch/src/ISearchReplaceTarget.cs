namespace MineTro.Search
{
    /*
     * ISearchReplaceTarget
     * A filter whose text can be changed in place: length characters from index in the chunk of
     * the given category are replaced by newValue.
     */
    public interface ISearchReplaceTarget
    {
        void Replace(SearchCategory category, int index, int length, string newValue);
    }
}
