using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MineTro.Search;
using Xunit;

namespace MineTro.Tests
{
    public class SearchTests
    {
        // A piece of text that can hold other pieces, and is changed in place by Replace.
        class TextFilter : IFilter, ISearchReplaceTarget
        {
            public string Text;
            public SearchCategory Category = SearchCategory.Topic;
            public List<IFilter> Children = new List<IFilter>();

            public IEnumerable<TextChunk> GetTextChunks(FilterOptions options)
            {
                if (Text != null)
                    yield return new TextChunk { Text = new StringReader(Text), Category = Category };
            }

            public IEnumerable<IFilter> GetChildFilters(FilterOptions options)
            {
                return Children;
            }

            public event EventHandler FilterTextChanged;

            public void Replace(SearchCategory category, int index, int length, string newValue)
            {
                Text = Text.Substring(0, index) + newValue + Text.Substring(index + length);
            }
        }

        class Navigator : ISearchResultNavigator
        {
            public IFilter Accepts;
            public List<SearchResultDescriptor> Visited = new List<SearchResultDescriptor>();

            public bool CanNavigateTo(SearchResultDescriptor obj) { return obj.SourceObject == Accepts; }

            public void NavigateTo(SearchResultDescriptor obj) { Visited.Add(obj); }
        }

        static readonly SearchCategory[] All = { SearchCategory.Topic, SearchCategory.Notes };

        [Fact]
        public void FindsTextThroughCombinedFilterAndGoesToTheHitThroughCombinedNavigator()
        {
            var topic = new TextFilter { Text = "Plan the launch" };
            var document = new TextFilter { Children = { topic } };
            var filter = new CombinedFilter();
            filter.Register(document);

            var hit = new Searcher("launch", filter, SearchOptions.None, All).Results.Single();
            Assert.Same(topic, hit.SourceObject);
            Assert.Equal(9, hit.Start);
            Assert.Equal(6, hit.Length);

            var other = new Navigator { Accepts = document };
            var view = new Navigator { Accepts = topic };
            var navigator = new CombinedNavigator();
            navigator.Register(other);
            navigator.Register(view);
            Assert.True(navigator.CanNavigateTo(hit));
            navigator.NavigateTo(hit);
            Assert.Empty(other.Visited);
            Assert.Same(hit, view.Visited.Single());
        }

        [Fact]
        public void MatchCaseAndCategoriesLimitTheHits()
        {
            var topic = new TextFilter { Text = "Apple apple APPLE" };
            var note = new TextFilter { Text = "apple pie", Category = SearchCategory.Note };
            var map = new TextFilter { Children = { topic, note } };

            Assert.Equal(new[] { 0, 6, 12, 0 }, new Searcher("apple", map, SearchOptions.None, All).Results.Select(r => r.Start));
            Assert.Equal(new[] { 6, 0 }, new Searcher("apple", map, SearchOptions.MatchCase, All).Results.Select(r => r.Start));
            // The Find window asks for Notes; topics hand out their notes as Note.
            Assert.Same(note, new Searcher("pie", map, SearchOptions.None, new[] { SearchCategory.Notes }).Results.Single().SourceObject);
            Assert.Empty(new Searcher("pie", map, SearchOptions.None, new[] { SearchCategory.Topic }).Results);
            Assert.Empty(new Searcher("", map, SearchOptions.None, All).Results);
        }

        [Fact]
        public void ReplacingEachHitMovesTheLaterHitsOfTheSameText()
        {
            var topic = new TextFilter { Text = "cat and cat and cat" };
            var results = new Searcher("cat", topic, SearchOptions.None, All).Results.ToList();

            foreach (var r in results)
                Replacer.Replace(topic, r, "tiger", results);

            Assert.Equal("tiger and tiger and tiger", topic.Text);
        }
    }
}
