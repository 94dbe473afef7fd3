namespace MineTro.Search
{
    /*
     * SearchResultDescriptor
     * One hit: the filter and the chunk category it was found in, and where it lies in that
     * chunk's text. Start moves when an earlier hit of the same chunk is replaced.
     */
    public class SearchResultDescriptor
    {
        string TheLine;

        public SearchResultDescriptor(IFilter sourceObject, SearchCategory searchCategory, int start, int length, string line)
        {
            this.SourceObject = sourceObject;
            this.SearchCategory = searchCategory;
            this.Start = start;
            this.Length = length;
            this.TheLine = line;
        }

        public IFilter SourceObject { get; private set; }

        public SearchCategory SearchCategory { get; private set; }

        public int Start { get; set; }

        public int Length { get; private set; }

        // The line of text the hit was found in, as the result list shows it.
        public override string ToString()
        {
            return this.TheLine;
        }
    }
}
