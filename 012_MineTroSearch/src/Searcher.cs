using System;
using System.Collections.Generic;

namespace MineTro.Search
{
    /*
     * Searcher
     * Finds every occurrence of a term in a filter and, depth first, in all filters below it,
     * looking only at chunks of the chosen categories. Results are produced as they are found, so
     * a caller may stop early.
     */
    public class Searcher
    {
        string SearchTerm;
        IFilter Target;
        StringComparison Comparison;
        SearchCategory[] Categories;

        public Searcher(string searchTerm, IFilter target, SearchOptions options, SearchCategory[] categories)
        {
            this.SearchTerm = searchTerm;
            this.Target = target;
            this.Comparison = (options & SearchOptions.MatchCase) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            this.Categories = categories;
        }

        public IEnumerable<SearchResultDescriptor> Results
        {
            get
            {
                if (this.Target == null || string.IsNullOrEmpty(this.SearchTerm))
                    return new SearchResultDescriptor[0];
                return this.Search(this.Target);
            }
        }

        IEnumerable<SearchResultDescriptor> Search(IFilter filter)
        {
            foreach (TextChunk chunk in filter.GetTextChunks(FilterOptions.None))
            {
                if (Array.IndexOf(this.Categories, chunk.Category) < 0)
                    continue;

                string text = chunk.Text.ReadToEnd();
                for (int i = text.IndexOf(this.SearchTerm, this.Comparison); i >= 0; i = text.IndexOf(this.SearchTerm, i + this.SearchTerm.Length, this.Comparison))
                {
                    int lineStart = text.LastIndexOf('\n', i) + 1;
                    int lineEnd = text.IndexOf('\n', i);
                    string line = text.Substring(lineStart, (lineEnd < 0 ? text.Length : lineEnd) - lineStart).Trim();
                    yield return new SearchResultDescriptor(filter, chunk.Category, i, this.SearchTerm.Length, line);
                }
            }

            foreach (IFilter child in filter.GetChildFilters(FilterOptions.None))
            {
                foreach (SearchResultDescriptor result in this.Search(child))
                    yield return result;
            }
        }
    }
}
