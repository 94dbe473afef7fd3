namespace MineTro.Search
{
    /*
     * SearchTarget
     * A named filter the user can choose to search in.
     */
    public class SearchTarget
    {
        public SearchTarget(string targetName, IFilter filter)
        {
            this.TargetName = targetName;
            this.Filter = filter;
        }

        public string TargetName { get; private set; }

        public IFilter Filter { get; private set; }
    }
}
