using System.Drawing;
using System.Linq;
using MineTro.Data;
using MineTro.GUI;
using PowerGui.Tree;
using Xunit;
using OutlineView = MineTro.GUI.OutlineView;

namespace MineTro.Tests
{
    /// <summary>The older WinForms views of MineTro.Gui: the map view (NovaView), the outline, the
    /// hyperlink editor. The controls need a display (xvfb-run under Linux).</summary>
    public class OlderViewsTests
    {
        static NMMap NewMap()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            map.Root.EnclosedTextArea.Text.String = "Plan";
            map.Root.CreateChild(doc.GraphicClassIdentifier, "Budget", PointF.Empty);
            map.Root.CreateChild(doc.GraphicClassIdentifier, "Team", PointF.Empty);
            return map;
        }

        static string[] Texts(NMMapBranch parent)
        {
            return parent.Children.Select(b => b.EnclosedTextArea.Text.String).ToArray();
        }

        [Fact]
        public void MapViewAddsABranchToTheMapAndUndoesIt()
        {
            NMMap map = NewMap();
            using (var view = new NovaView { Size = new Size(600, 400) })
            {
                view.Map = map;
                string[] before = Texts(map.Root);
                view.Select(map.Root);
                view.AddBranch(false);
                NMMapBranch added = view.MapUI.SelectedBranches.Single();
                Assert.Equal(3, map.Root.Children.Count);
                Assert.Contains(added, map.Root.Children);
                Assert.Same(added.EnclosedTextArea, view.EditingText);

                view.Undo();
                Assert.Equal(before, Texts(map.Root));
                Assert.False(view.IsEditing);
            }
        }

        static OutlineNode Row(OutlineView outline, string text)
        {
            return outline.Nodes.AllNodes.Cast<OutlineNode>().Single(n => n.Text.ToString() == text);
        }

        [Fact]
        public void OutlineListsTheMapsBranchesAndMovesThemInTheMap()
        {
            NMMap map = NewMap();
            using (var outline = new OutlineView())
            {
                outline.Document = map.Document;
                outline.FilterMap = map;
                OutlineNode root = (OutlineNode)outline.Nodes.Single();
                Assert.Equal("Plan", root.Text.ToString());
                Assert.Equal(Texts(map.Root), root.ChildNodes.Cast<OutlineNode>().Select(n => n.Text.ToString()));

                NMMapBranch budget = map.Root.Children.Single(b => b.EnclosedTextArea.Text.String == "Budget");
                budget.CreateChild(map.Document.GraphicClassIdentifier, "Rent", PointF.Empty);
                budget.CreateChild(map.Document.GraphicClassIdentifier, "Pay", PointF.Empty);
                outline.RefreshNodes();
                string[] order = Texts(budget);
                outline.Selection.AddNodes(Row(outline, order[1]));
                outline.MoveUp();
                Assert.Equal(order.Reverse(), Texts(budget));
                Assert.Equal(order.Reverse(), Row(outline, "Budget").ChildNodes.Cast<OutlineNode>().Select(n => n.Text.ToString()));

                // the map's change reloads an outline that has no focus, which clears its selection
                outline.Selection.AddNodes(Row(outline, order[1]));
                outline.MoveDown();
                Assert.Equal(order, Texts(budget));

                outline.Selection.AddNodes(Row(outline, order[1]));
                outline.MoveRight();
                Assert.Equal(new[] { order[0] }, Texts(budget));
                Assert.Equal(new[] { order[1] }, Texts(budget.Children[0]));
            }
        }
    }
}
