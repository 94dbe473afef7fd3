using System.Collections.Generic;

namespace MineTro.Search
{
    /*
     * Replacer
     * Replaces one hit in its target, then moves the later hits of the same chunk by the change in
     * length, so that they still point at their text.
     */
    public static class Replacer
    {
        public static void Replace(ISearchReplaceTarget target, SearchResultDescriptor result, string newValue, IEnumerable<SearchResultDescriptor> results)
        {
            target.Replace(result.SearchCategory, result.Start, result.Length, newValue);

            int shift = newValue.Length - result.Length;
            foreach (SearchResultDescriptor r in results)
            {
                if (r != result && r.SearchCategory == result.SearchCategory && r.Start > result.Start)
                    r.Start += shift;
            }
        }
    }
}
