using System.Linq;
using MineTro.Controller;
using MineTro.Data;
using MineTro.Utils;
using Xunit;

namespace MineTro.Tests
{
    // The command actions that only rearrange the topic tree; the clipboard, dialogs and the
    // map-wide topic limit need WPF or a map, which Mono lacks.
    public class ControllerTests
    {
        private static TopicNode Root(UndoManager undo, params string[] children)
        {
            var root = new TopicNode(new Topic("Root")) { UndoManager = undo };
            foreach (string child in children)
                root.AddTopic(new Topic(child));
            return root;
        }

        private static string Texts(TopicNode parent)
        {
            return string.Join(",", parent.SubTopics.Select(n => n.Topic.PlainText));
        }

        private static TopicNode Child(TopicNode parent, string text)
        {
            return parent.SubTopics.First(n => n.Topic.PlainText == text);
        }

        [Fact]
        public void MovingUpAndDownKeepsTopicsAtTheEdgesAndUndoesAsOneStep()
        {
            var undo = new UndoManager();
            TopicNode root = Root(undo, "A", "B", "C", "D");

            var moved = CommonCmdActions.MoveUp_CmdExecuted(new[] { Child(root, "A"), Child(root, "C"), Child(root, "D") });
            Assert.Equal("A,C,D,B", Texts(root));
            Assert.Equal(new[] { "C", "D" }, moved.Select(n => n.Topic.PlainText));

            CommonCmdActions.MoveDown_CmdExecuted(new[] { Child(root, "C"), Child(root, "B") });
            Assert.Equal("A,D,C,B", Texts(root));

            undo.Undo();
            Assert.Equal("A,C,D,B", Texts(root));
            undo.Undo();
            Assert.Equal("A,B,C,D", Texts(root));
        }

        [Fact]
        public void IndentGoesUnderTheSiblingAboveAndOutdentTakesTheFollowingSiblingsAlong()
        {
            var undo = new UndoManager();
            TopicNode root = Root(undo, "A", "B", "C");
            TopicNode a = Child(root, "A"), b = Child(root, "B");

            Assert.Empty(CommonCmdActions.ExecuteIndentCmd(new[] { a }));
            CommonCmdActions.ExecuteIndentCmd(new[] { b, Child(root, "C") });
            Assert.Equal("A", Texts(root));
            Assert.Equal("B,C", Texts(a));

            Assert.Same(b, CommonCmdActions.ExecuteOutdentCmd(new[] { b }).Single());
            Assert.Equal("A,B", Texts(root));
            Assert.Equal("C", Texts(b));

            undo.Undo();
            Assert.Equal("B,C", Texts(a));
        }

        [Fact]
        public void MovingLeftAndRightChangesTheLevel()
        {
            var undo = new UndoManager();
            TopicNode root = Root(undo, "A", "B");
            TopicNode b = Child(root, "B");

            CommonCmdActions.MoveRight_CmdExecuted(new[] { b });
            Assert.Equal("B", Texts(Child(root, "A")));
            CommonCmdActions.MoveLeft_CmdExecuted(new[] { b });
            Assert.Equal("A,B", Texts(root));

            TopicNode a = Child(root, "A");
            CommonCmdActions.MoveLeft_CmdExecuted(new[] { a.AddTopic(new Topic("A1")), a.AddTopic(new Topic("A2")) });
            Assert.Equal("A,A1,A2,B", Texts(root));
        }

        [Fact]
        public void GroupingPutsTheTopLevelSelectionUnderANewTopicWhereTheFirstOfItStood()
        {
            var undo = new UndoManager();
            TopicNode root = Root(undo, "A", "B", "C");
            TopicNode b = Child(root, "B"), c = Child(root, "C");
            TopicNode grandChild = c.AddTopic(new Topic("D"));

            TopicNode group = CommonCmdActions.Group(new[] { b, grandChild, c });
            Assert.Equal("A," + Messages.Title, Texts(root));
            Assert.Equal("B,C", Texts(group));
            Assert.Equal("D", Texts(c));

            undo.Undo();
            Assert.Equal("A,B,C", Texts(root));
        }

        [Fact]
        public void ExpandLevelsOpenOneTwoOrAllLevelsAndCloseTheLevelBelow()
        {
            TopicNode root = Root(new UndoManager(), "A", "B");
            TopicNode a = Child(root, "A");
            TopicNode a1 = a.AddTopic(new Topic("A1"));
            a1.AddTopic(new Topic("A11"));

            TopicNodeCommandBindings.SetExpandLevel(root, TopicNodeCommandBindings.ExpandLevel.OneLevel);
            Assert.True(root.IsExpanded);
            Assert.False(a.IsExpanded);

            TopicNodeCommandBindings.SetExpandLevel(root, TopicNodeCommandBindings.ExpandLevel.TwoLevels);
            Assert.True(a.IsExpanded);
            Assert.False(a1.IsExpanded);

            TopicNodeCommandBindings.SetExpandLevel(root, TopicNodeCommandBindings.ExpandLevel.AllLevels);
            Assert.True(a1.IsExpanded);

            TopicNodeCommandBindings.SetExpandLevel(root, TopicNodeCommandBindings.ExpandLevel.Collapsed);
            Assert.False(root.IsExpanded);
            Assert.True(a1.IsExpanded);
        }

        [Fact]
        public void TheTopicSelectedAfterADeleteIsTheNextSiblingElseThePreviousElseTheParent()
        {
            TopicNode root = Root(new UndoManager(), "A", "B");
            TopicNode a = Child(root, "A"), b = Child(root, "B");

            Assert.Same(b, CommonCmdActions.FindSiblingOrParent(a));
            Assert.Same(a, CommonCmdActions.FindSiblingOrParent(b));
            Assert.Null(CommonCmdActions.FindSiblingOrParent(root));
            root.IsExpanded = false;
            Assert.Same(root, CommonCmdActions.FindSiblingOrParent(a));
        }
    }
}
