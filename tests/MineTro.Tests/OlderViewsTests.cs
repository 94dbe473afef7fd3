using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Linq;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.GUI;
using Xunit;
using OutlineView = MineTro.GUI.OutlineView;

namespace MineTro.Tests
{
    /// <summary>The older WinForms views of MineTro.Gui: the map view (NovaView), the outline, the
    /// hyperlink editor, the navigator, the resources list. The controls need a display (xvfb-run under Linux).</summary>
    public class OlderViewsTests
    {
        static string[] Texts(NMMapBranch parent)
        {
            return parent.Children.Select(b => b.EnclosedTextArea.Text.String).ToArray();
        }

        /// <summary>Runs a control's handler of a mouse or key event, as the event would.</summary>
        static void Raise(Control control, string handler, EventArgs e)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        static void Mouse(Control control, string handler, Point at)
        {
            Raise(control, handler, new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
        }

        static void Type(Control control, string text)
        {
            foreach (char c in text)
                Raise(control, "OnKeyPress", new KeyPressEventArgs(c));
        }

        static OutlineNode Row(OutlineView outline, string text)
        {
            return outline.Nodes.AllNodes.Cast<OutlineNode>().Single(n => n.Text.ToString() == text);
        }

        static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                    yield return grandChild;
            }
        }

        [Fact]
        public void MapViewShowsTheMapAndAddsABranchThatUndoRemoves()
        {
            NMMap map = OlderUiTests.NewMap();
            using (var view = new NovaView { Size = new Size(600, 400) })
            {
                // a view paints before it has a map, too
                using (var blank = new Bitmap(view.Width, view.Height))
                    view.DrawToBitmap(blank, new Rectangle(Point.Empty, blank.Size));
                view.Map = map;
                using (var shown = new Bitmap(view.Width, view.Height))
                {
                    view.DrawToBitmap(shown, new Rectangle(Point.Empty, shown.Size));
                    Color back = shown.GetPixel(0, 0);
                    Assert.Contains(Enumerable.Range(0, shown.Width * shown.Height), i => shown.GetPixel(i % shown.Width, i / shown.Width) != back);
                }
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

        [Fact]
        public void TextTypedInTheMapViewNamesTheNewBranch()
        {
            NMMap map = OlderUiTests.NewMap();
            using (var view = new NovaView { Size = new Size(600, 400) })
            {
                view.Map = map;
                view.Select(map.Root.Children[0]);
                view.AddBranch(true);
                NMMapBranch added = view.MapUI.SelectedBranches.Single();
                Type(view.EditingTextView, "Costs");
                view.StopEditing();

                Assert.Equal("Costs", added.EnclosedTextArea.Text.String);
                Assert.Same(map.Root, added.Parent);
            }
        }

        [Fact]
        public void TextRetypedInTheMapViewIsUndoneAndCancelled()
        {
            NMMap map = OlderUiTests.NewMap();
            NMRichText text = map.Root.Children[0].EnclosedTextArea.Text;
            string before = text.String;
            using (var view = new NovaView { Size = new Size(600, 400) })
            {
                view.Map = map;
                view.Select(map.Root.Children[0]);
                view.StartEditing();
                Type(view.EditingTextView, "Costs");
                for (int i = 0; i < "Costs".Length; i++)
                    view.Undo();
                Assert.Equal(before, text.String);
                view.StopEditing();

                view.StartEditing();
                Type(view.EditingTextView, "Oops");
                Assert.Equal("Oops", text.String);
                view.CancelEditing();
                Assert.Equal(before, text.String);
            }
        }

        [Fact]
        public void BranchDraggedOntoAnotherIsGraftedThere()
        {
            NMMap map = OlderUiTests.NewMap();
            using (var view = new NovaView { Size = new Size(800, 600) })
            {
                view.Map = map;
                NMMapBranch dragged = map.Root.Children[0], target = map.Root.Children[1];
                Func<NMMapBranch, Point> middle = br => view.ToControl(new PointF(br.BranchBounds.X + br.BranchBounds.Width / 2, br.BranchBounds.Y + br.BranchBounds.Height / 2));
                Point from = middle(dragged), to = middle(target);
                to.X += target.IsLeftOfRoot ? -8 : 8; // the outer side of the target: graft as its child

                Mouse(view, "OnMouseDown", from);
                view.Capture = true; // as the mouse button down does
                for (int i = 1; i <= 10; i++)
                    Mouse(view, "OnMouseMove", new Point(from.X + (to.X - from.X) * i / 10, from.Y + (to.Y - from.Y) * i / 10));
                Mouse(view, "OnMouseUp", to);

                Assert.Same(target, dragged.Parent);
                Assert.Equal(new[] { target }, map.Root.Children);
            }
        }

        [Fact]
        public void TextTypedInTheOutlineRenamesTheBranch()
        {
            NMMap map = OlderUiTests.NewMap();
            using (var outline = new OutlineView { Size = new Size(300, 200) })
            {
                outline.Document = map.Document;
                outline.FilterMap = map;
                outline.FocusedNode = Row(outline, "Budget");
                Raise(outline, "OnKeyDown", new KeyEventArgs(Keys.F2));
                var editor = ((OutlineCell)outline.Cells.DefaultValue).Control;
                editor.SelectAll();
                Type(editor, "Money");
                outline.StopEditing();

                Assert.Equal(new[] { "Money", "Team" }, Texts(map.Root).OrderBy(t => t));
            }
        }

        [Fact]
        public void OutlineListsTheMapsBranchesAndMovesThemInTheMap()
        {
            NMMap map = OlderUiTests.NewMap();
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
                Assert.Equal(Enumerable.Reverse(order), Texts(budget));
                Assert.Equal(Enumerable.Reverse(order), Row(outline, "Budget").ChildNodes.Cast<OutlineNode>().Select(n => n.Text.ToString()));

                // the map's change reloads an outline that has no focus, which clears its selection
                outline.Selection.AddNodes(Row(outline, order[1]));
                outline.MoveDown();
                Assert.Equal(order, Texts(budget));

                outline.Selection.AddNodes(Row(outline, order[1]));
                outline.MoveRight();
                Assert.Equal(new[] { order[0] }, Texts(budget));
                Assert.Equal(new[] { order[1] }, Texts(budget.Children[0]));

                // two rows dropped before their first sibling stand there in their order
                NMMapBranch team = map.Root.Children.Single(b => b.EnclosedTextArea.Text.String == "Team");
                foreach (string name in new[] { "Ann", "Bob", "Cy" })
                    team.CreateChild(map.Document.GraphicClassIdentifier, name, PointF.Empty);
                outline.RefreshNodes();
                string[] staff = Texts(team);
                typeof(PowerGui.Tree.TreeView).GetProperty("DropTarget").SetValue(outline, new PowerGui.Tree.DropState(PowerGui.Tree.DragLocation.Before, Row(outline, staff[0])));
                var dragged = new DataObject("OutlineNodes", new List<OutlineNode> { Row(outline, staff[1]), Row(outline, staff[2]) });
                Raise(outline, "OnDragDrop", new DragEventArgs(dragged, 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
                Assert.Equal(new[] { staff[1], staff[2], staff[0] }, Texts(team));
            }
        }

        [Fact]
        public void LinkEditedInTheSettingsReplacesTheBranchsLink()
        {
            NMMapBranch branch = OlderUiTests.NewMap().Root.Children[0];
            branch.CreateHyperlinkUrl("http://example.org/");
            branch.CreateHyperlink(NMHyperlinkLinkType.MineTroDocumentFile, "plan.nmind", "Budget", null, null);
            using (var settings = new HyperlinkSettingsControl())
            {
                settings.Init();
                settings.EditHyperlinks(branch, null);
                All(settings).OfType<TextBox>().Single(t => t.Name == "textNovaFileSelect").Text = "Team";

                NMHyperlink link = branch.Hyperlinks[1];
                Assert.Equal(NMHyperlinkLinkType.MineTroDocumentFile, link.LinkType);
                Assert.Equal("plan.nmind", link.LinkUrl);
                Assert.Equal("Team", link.LinkArg);
                Assert.Equal("http://example.org/", branch.Hyperlinks[0].LinkUrl);
            }
        }

        [Fact]
        public void NavigatorClickMovesTheMapViewThere()
        {
            using (var view = new NovaView { Size = new Size(600, 400) })
            using (var navigator = new NavigatorView { View = view })
            {
                view.Map = OlderUiTests.NewMap();
                Mouse(navigator, "OnMouseDown", new Point(navigator.Width / 2, navigator.Height / 2));
                PointF middle = view.GetCenter();
                Mouse(navigator, "OnMouseDown", new Point(navigator.Width / 4, navigator.Height / 4));
                Assert.True(view.GetCenter().X < middle.X && view.GetCenter().Y < middle.Y);
            }
        }

        [Fact]
        public void GraftTargetIsChosenByWhereTheDraggedBranchIsDropped()
        {
            NMMap map = OlderUiTests.NewMap();
            NMMapBranch child = map.Root.Children[0];
            RectangleF root = map.Root.BranchBounds, bounds = child.BranchBounds;
            PointF middle = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            float outward = child.IsLeftOfRoot ? -10 : 10;

            Assert.Equal(NovaView.ReparentOperation.GraftRoot, GraftingAnimation.HitTest(map.Root, new PointF(root.X + root.Width / 2, root.Y + root.Height / 2), 20));
            Assert.Equal(NovaView.ReparentOperation.Moving, GraftingAnimation.HitTest(child, new PointF(middle.X, middle.Y + 30), 20));
            Assert.Equal(NovaView.ReparentOperation.GraftAsAboveSibling, GraftingAnimation.HitTest(child, new PointF(middle.X, middle.Y - 10), 20));
            Assert.Equal(NovaView.ReparentOperation.GraftAsBelowSibling, GraftingAnimation.HitTest(child, new PointF(middle.X, middle.Y + 10), 20));
            Assert.Equal(NovaView.ReparentOperation.GraftAsChild, GraftingAnimation.HitTest(child, new PointF(middle.X + outward, middle.Y), 20));
            Assert.Equal(NovaView.ReparentOperation.Moving, GraftingAnimation.HitTest(child, new PointF(middle.X - outward, middle.Y), 20));
        }

        [Fact]
        public void ResourcesListShowsEachResourceWithItsUses()
        {
            NMMap map = OlderUiTests.NewMap();
            NMMapsDoc doc = map.Document;
            var anna = new NMResource("Anna");
            doc.Resources.Add(anna);
            doc.Resources.Add(new NMResource("Ben"));
            map.Root.Children[0].AllocatedResourcesIdentifiers.Add(anna.ResourceIdentifier);
            using (var list = new ResourcesListControl())
            {
                list.LoadDataFromDocument(doc);
                ListView rows = list.Controls.OfType<ListView>().Single();
                Assert.Equal(new[] { "Anna 1", "Ben 0" }, rows.Items.Cast<ListViewItem>().Select(r => r.Text.Trim() + " " + r.SubItems[1].Text));
                Assert.Equal("Ben", list.SelectedItem.Name);
                list.LoadDataFromDocument(OlderUiTests.NewMap().Document);
                Assert.Null(list.SelectedItem);
            }
        }
    }
}