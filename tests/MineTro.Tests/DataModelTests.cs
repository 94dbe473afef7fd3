using System.Linq;
using System.Xml.Linq;
using MineTro.Data;
using MineTro.Search;
using MineTro.Utils;
using Xunit;

namespace MineTro.Tests
{
    // Saving, loading, copying and pasting write through XmlHelper, whose colour and font values
    // hold WPF types that Mono lacks, and maps build WPF-coloured styles; these tests keep to node
    // trees, which Mono runs.
    public class DataModelTests
    {
        [Fact]
        public void NodesAddedMovedAndRemovedAreUndoneAndRedone()
        {
            var undo = new UndoManager();
            var root = new TopicNode(new Topic("Plan")) { UndoManager = undo };
            TopicNode a = root.AddTopic(new Topic("A"));
            TopicNode b = root.AddTopic(new Topic("B"));

            TopicNode c = a.AddTopic(new Topic("C"));
            undo.Undo();
            Assert.Empty(a.SubTopics);
            Assert.Null(c.ParentTopicNode);
            undo.Redo();
            Assert.Same(a, c.ParentTopicNode);

            using (undo.BeginGroup("move"))
            {
                c.Remove();
                b.AddTopicNode(c);
            }
            undo.Undo();
            Assert.Same(a, c.ParentTopicNode);
            Assert.Empty(b.SubTopics);
            undo.Redo();
            Assert.Same(b, c.ParentTopicNode);
            Assert.Equal(2, c.Level);

            c.Remove();
            Assert.Empty(b.SubTopics);
            undo.Undo();
            Assert.Same(c, b.SubTopics.Single());
        }

        [Fact]
        public void NodesAreNotAddedOrRemovedWhereTheRulesOrAHandlerForbid()
        {
            var root = new TopicNode(new Topic("Plan"));
            var boundary = new TopicNode(new Topic()) { TopicNodeType = TopicNodeType.Boundary };
            Assert.True(root.AddTopicNode(boundary));
            Assert.Null(boundary.AddTopic(new Topic("Inside")));

            TopicNode child = root.AddTopic(new Topic("Child"));
            root.CanRemoveTopicNode += (s, e) => e.Cancel = true;
            child.Remove();
            Assert.Same(root, child.ParentTopicNode);

            root.TopicNodeAdding += (s, e) => e.Cancel = true;
            Assert.Null(child.AddTopic(new Topic("Grandchild")));
            Assert.Empty(child.SubTopics);
        }

        [Fact]
        public void ReplacingAWordAfterALineBreakKeepsBothLines()
        {
            var topic = new Topic { UndoManager = new UndoManager() };
            topic.NMText = XElement.Parse("<nmText><t>Kick-off</t><p/><t>launch review</t></nmText>");

            var hit = new Searcher("launch", topic, SearchOptions.None, new[] { SearchCategory.Topic }).Results.Single();
            Replacer.Replace(topic, hit, "start", new[] { hit });

            Assert.Equal("Kick-off" + System.Environment.NewLine + "start review", topic.PlainText);
        }

        [Fact]
        public void AlphabeticNumberingGoesThroughTheAlphabetInItsOwnCase()
        {
            var sequences = MineTro.Data.Styles.NumberingSequence.SequenceProvider.Instance;
            Assert.Equal("K", sequences["UppercaseAlphabetNumbering"].ConvertToSequenceString(11));
            Assert.Equal("z", sequences["LowercaseAlphabetNumbering"].ConvertToSequenceString(26));
        }
    }
}
