using System.Linq;
using System.Xml.Linq;
using MineTro.Data;
using MineTro.Search;
using MineTro.Utils;
using Xunit;

namespace MineTro.Tests
{
    public class PluginJoinTests
    {
        [Fact]
        public void NotesAsTheEditorWritesThemAreShownFoundReplacedAndTheirImagesKept()
        {
            var topic = new Topic("Plan") { UndoManager = new UndoManager() };
            Assert.False(topic.HasNotes);

            // The notes editor writes <notes name><Paragraphs><Para>..., a line break closing each paragraph but the last.
            topic.Notes = new XElement(Topic.NotesProperty.XmlElementName,
                new XElement("Paragraphs", new XElement("Para", "Ask Anna", new XElement("crlf")),
                    new XElement("Para", "by Friday", new XElement("Image", new XAttribute("src", "res-1")))));
            Assert.True(topic.HasNotes);
            Assert.Contains("res-1", topic.ResourcesInUse);

            var hits = new Searcher("Friday", topic, SearchOptions.None, new[] { SearchCategory.Notes }).Results.ToList();
            Assert.Equal(11, hits.Single().Start);
            Replacer.Replace(topic, hits.Single(), "Monday", hits);
            Assert.Equal("by Monday", topic.Notes.Element("Paragraphs").Elements("Para").Last().Value);
            // The paragraph's image stays where it was.
            Assert.NotNull(topic.Notes.Element("Paragraphs").Elements("Para").Last().Element("Image"));
        }
    }
}
