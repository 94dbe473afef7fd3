using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.GUI;
using MineTro.GUI.ImportExports;
using MineTro.GUI.ScreenWriter;
using MineTro.GUI.Tutor;
using Document = PowerGui.Text.Document;
using Xunit;

namespace MineTro.Tests
{
    /// <summary>The older WinForms parts of MineTro.Gui: screenwriting, tutorials, PDF export
    /// dialog. The controls need a display (xvfb-run under Linux).</summary>
    public class WinFormsPartsTests
    {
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
        public void ScriptKeepsEachLineStyleThroughItsXml()
        {
            Document script = SWUtility.CreateNewSWScript();
            script.Append("INT. HOUSE - DAY");
            SWUtility.SetStyle(script, 0, SWStyle.Scene);
            script.Append("\nANNA");
            SWUtility.SetStyle(script, script.Length, SWStyle.CharacterName);
            script.Append("\nHello.");
            SWUtility.SetStyle(script, script.Length, SWStyle.Dialogue);

            Document read = SWUtility.FromXmlString(SWUtility.ToXmlString(script));

            Assert.Equal("INT. HOUSE - DAY\nANNA\nHello.", read.ToString());
            Assert.Equal(new[] { SWStyle.Scene, SWStyle.CharacterName, SWStyle.Dialogue },
                Enumerable.Range(0, read.LineCount).Select(line => SWUtility.GetStyle(read, line)).ToArray());
        }

        [Fact]
        public void TabAndEnterMoveToTheScreenplaysNextElement()
        {
            Assert.Equal(SWStyle.Dialogue, SWUtility.NextStyle(SWStyle.CharacterName, true, false));
            Assert.Equal(SWStyle.Parenthetical, SWUtility.NextStyle(SWStyle.Dialogue, false, true));
            Assert.Equal(SWStyle.CharacterName, SWUtility.NextStyle(SWStyle.Action, false, false));
        }

        [Fact]
        public void AutoCompleteSelectsTheLongestMatchAndStaysInTheList()
        {
            using (var form = new AutoCompleteForm())
            {
                form.Items = new List<string> { "int.", "ext.", "int./ext." };
                Assert.Equal("INT./EXT.", form.Suggest("Int./E"));
                form.MoveKey(Keys.Down);
                Assert.Equal(2, form.SelectedIndex);
                form.MoveKey(Keys.Home);
                Assert.Equal("INT.", form.SelectedItem);
            }
        }

        [Fact]
        public void TickingATutorialStoresItsIdOnceAndUntickingRemovesIt()
        {
            WindowSettings.Shared.CompletedTutorialIDs = new[] { "intro" };
            var tutorial = new TutorialData { ID = "maps", Title = "Maps" };
            using (var list = new TutorialsListControl())
            {
                list.LoadData(new[] { tutorial });
                CheckBox box = All(list).OfType<CheckBox>().Single(c => c.Appearance == Appearance.Normal);

                box.Checked = true;
                Assert.Equal(TutorialData.TutorialState.Completed, tutorial.State);
                Assert.Equal(new[] { "intro", "maps" }, WindowSettings.Shared.CompletedTutorialIDs);

                box.Checked = false;
                Assert.Equal(TutorialData.TutorialState.NotStarted, tutorial.State);
                Assert.Equal(new[] { "intro" }, WindowSettings.Shared.CompletedTutorialIDs);
            }
        }

        [Fact]
        public void PdfExportTakesTheTickedMapsInListOrder()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap first = doc.Maps[0], second = doc.AddDefaultMap(), third = doc.AddDefaultMap();
            first.MapName = "One";
            second.MapName = "Two";
            third.MapName = "Three";
            using (var dialog = new PdfExportDialog(doc))
            {
                dialog.Show();
                All(dialog).OfType<CheckBox>().Single(c => c.Text == "Two").Checked = false;
                All(dialog).OfType<Button>().Single(b => b.Name == "buttonExport").PerformClick();

                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                Assert.Equal(new[] { first, third }, dialog.MapsToExport);
            }
        }
    }
}
