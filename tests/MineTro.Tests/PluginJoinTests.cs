using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using MineTro.Data;
using MineTro.Data.ProjectManagement;
using MineTro.ProjectManagement.OnTopicUI;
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

        [Fact]
        public void TheTopicPanelsCheckReportsATaskWithADurationAsChangedAndAnEmptyTaskAsNot()
        {
            // The check that the controller runs for each topic visual; its panel is WPF, so the check is called alone.
            var check = typeof(OnTopicUIController).GetMethod("ChangedTaskProperties", BindingFlags.NonPublic | BindingFlags.Instance);
            var controller = FormatterServices.GetUninitializedObject(typeof(OnTopicUIController));
            var planned = new Topic("Plan") { UndoManager = new UndoManager() };
            planned.TaskData.Duration = 3;

            Assert.Equal(new[] { TaskData.DurationProperty.Name }, (List<string>)check.Invoke(controller, new object[] { planned.TaskData }));
            Assert.Empty((List<string>)check.Invoke(controller, new object[] { new Topic("Idea").TaskData }));
        }
    }
}
