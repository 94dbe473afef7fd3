using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.GUI;
using MineTro.GUI.ImportExports;
using MineTro.GUI.Printing;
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

        /// <summary>Sends a key to a control as the keyboard would: down, then the character.</summary>
        static void Press(Control control, Keys key)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(key) });
        }

        static void Type(Control control, string text)
        {
            foreach (char c in text)
                typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyPressEventArgs(c) });
        }

        static SWStyle[] Styles(Document script)
        {
            return Enumerable.Range(0, script.LineCount).Select(line => SWUtility.GetStyle(script, line)).ToArray();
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
            Assert.Equal(new[] { SWStyle.Scene, SWStyle.CharacterName, SWStyle.Dialogue }, Styles(read));
        }

        [Fact]
        public void TabAndEnterInTheEditorWriteTheNextElements()
        {
            using (var form = new ScreenwritingForm())
            {
                var changed = new List<string>();
                form.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
                Assert.Equal("Action", form.TabStyle);
                Type(form.View, "Anna");
                Assert.Equal("Character name", form.TabStyle);
                Press(form.View, Keys.Tab);
                Press(form.View, Keys.Enter);
                Type(form.View, "Hello.");

                Assert.Equal("Anna\nHello.", form.View.Text);
                Assert.Equal(new[] { SWStyle.CharacterName, SWStyle.Dialogue }, Styles(form.View.Document));
                Assert.Equal("Parenthetical", form.TabStyle);
                Assert.Equal("Action", form.EnterStyle);
                Assert.Contains("EnterStyle", changed);
            }
        }

        [Fact]
        public void SceneHeadingsAndNamesAreCompletedFromTheScript()
        {
            using (var form = new ScreenwritingForm())
            {
                form.Show();
                SWView view = form.View;
                view.SelectionStyle = SWStyle.Scene;
                Type(view, "in");
                Press(view, Keys.Enter);
                Type(view, " HOUSE - ni");
                Press(view, Keys.Enter);
                Assert.Equal("INT. HOUSE - NIGHT", view.Text);

                Press(view, Keys.Enter);
                view.SelectionStyle = SWStyle.CharacterName;
                Type(view, "Anna");
                Press(view, Keys.Enter);
                Type(view, "Hi.");
                Press(view, Keys.Enter);
                view.SelectionStyle = SWStyle.CharacterName;
                Type(view, "an");
                Press(view, Keys.Enter);
                Assert.EndsWith("\nANNA", view.Text);
            }
        }

        [Fact]
        public void RibbonPanelAndEditorShowTheSameElement()
        {
            using (var form = new ScreenwritingForm())
            using (var panel = new SWRibbonPanel())
            {
                SWView view = form.View;
                view.Document = SWUtility.FromXmlString(SWUtility.ToXmlString(Script("ANNA", "Hello.")));
                panel.TextView = view;
                ComboBox elements = All(panel).OfType<ComboBox>().Single();

                view.Select(6, 0);
                Assert.Equal((int)SWStyle.Dialogue - 1, elements.SelectedIndex);
                Assert.Contains(All(panel).OfType<Label>(), label => label.Text == "Parenthetical");

                elements.SelectedIndex = (int)SWStyle.Shot - 1;
                Assert.Equal(SWStyle.Shot, view.SelectionStyle);
            }
        }

        /// <summary>A script of pairs of a character's name and a line of dialogue.</summary>
        static Document Script(params string[] nameAndLines)
        {
            Document script = SWUtility.CreateNewSWScript();
            for (int i = 0; i < nameAndLines.Length; i++)
            {
                if (i > 0)
                    script.Append("\n");
                script.Append(nameAndLines[i]);
                SWUtility.SetStyle(script, script.Length, i % 2 == 0 ? SWStyle.CharacterName : SWStyle.Dialogue);
            }
            return script;
        }

        /// <summary>Prints pages of a letter-size sheet (816 x 1056) with the given margins until the
        /// element has no more, or most pages; gives the number printed.</summary>
        static int PagesPrinted(Action<PrintPageEventArgs> printPage, Rectangle margins, int most)
        {
            int pages = 0;
            PrintPageEventArgs e;
            using (var page = new Bitmap(816, 1056))
            using (Graphics g = Graphics.FromImage(page))
                do
                {
                    pages++;
                    e = new PrintPageEventArgs(g, margins, new Rectangle(0, 0, 816, 1056), null);
                    printPage(e);
                } while (e.HasMorePages && pages < most);
            return pages;
        }

        [Fact]
        public void PrintedScriptRunsOverAsManyPagesAsItsLinesFill()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            // 40 names (a blank line before each) and 40 lines of dialogue fill 120 rows of 59 a page
            doc.Maps[0].Root.ScreenwriterText.SetText(Script(Enumerable.Range(0, 80).Select(i => i % 2 == 0 ? "ANNA" : "Hello.").ToArray()));
            var element = new SWPrintElement { Map = doc.Maps[0], Option = new SWPrintElement.SWOption { allScriptEvenIfDisabled = true } };
            Assert.Equal(3, PagesPrinted(element.PrintPage, new Rectangle(0, 0, 816, 1056), 10));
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
        public void ScriptPrintOptionsComeFromTheMapsPrintSettings()
        {
            var settings = new PrintDictionary { SWIncludeMapText = false, SWIncludeNotesText = true, SWAllScript = true };
            using (var layout = new ScreenWriterLayout())
            {
                layout.Set(settings);
                SWPrintElement.SWOption options = layout.GetOptions();

                Assert.False(options.includeMindMapText);
                Assert.True(options.includeBranchLongText);
                Assert.True(options.allScriptEvenIfDisabled);
                Assert.False(All(layout).OfType<CheckBox>().Single(box => box.Name == "checkIncBranchNote").Parent.Enabled);
            }
        }

        [Fact]
        public void PrintedOutlineGoesOnWherePreviousPageStopped()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMapBranch root = doc.Maps[0].Root;
            root.EnclosedTextArea.Text.String = "Plan";
            for (int i = 0; i < 150; i++)
                root.CreateChild(MineTro.Data.GRAPHIC_CLASS.LINE, "Step " + i, PointF.Empty);
            var element = new NSAttributedStringPrintElement
            {
                Map = doc.Maps[0],
                Option = new NSAttributedStringPrintElement.TextOption { Margins = new Margins(50, 50, 50, 50) }
            };
            Assert.InRange(PagesPrinted(element.PrintPage, new Rectangle(50, 50, 716, 956), 20), 2, 5);
        }

        [Fact]
        public void FileListButtonCountsTheChosenFilesAndGoesBackToItsText()
        {
            using (var button = new FileListButtonX { Text = "Attach" })
            {
                string[] announced = null;
                button.FileNamesChanged += (sender, e) => announced = e.Value;
                button.FileNames = new[] { "/tmp/one.txt", "/tmp/a-rather-long-name.txt" };

                Assert.Equal(new[] { "/tmp/one.txt", "/tmp/a-rather-long-name.txt" }, button.FileNames);
                Assert.Equal(button.FileNames, announced);
                Assert.Equal("2 files", button.Text);

                button.FileNames = new string[0];
                Assert.Equal("Attach", button.Text);
            }
        }

        [Fact]
        public void RainbowSliderKeysTurnTheAngleRoundTheCircle()
        {
            using (var slider = new RainbowSlider())
            {
                int changes = 0;
                slider.AngleChanged += delegate { changes++; };
                MethodInfo dialogKey = typeof(RainbowSlider).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance);
                dialogKey.Invoke(slider, new object[] { Keys.PageUp });
                dialogKey.Invoke(slider, new object[] { Keys.Down });

                Assert.Equal(351, slider.DegreeAngle);
                Assert.Equal(2, changes);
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
            string target = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            using (var dialog = new PdfExportDialog(doc))
            using (var answer = new Timer { Interval = 50 })
            {
                // Export asks for the target file: the user names it in Mono's save dialog and saves
                answer.Tick += delegate
                {
                    Form save = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                    if (save == null)
                        return;
                    answer.Stop();
                    All(save).OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = target;
                    ((Button)save.AcceptButton).PerformClick();
                };
                dialog.Show();
                All(dialog).OfType<CheckBox>().Single(c => c.Text == "Two").Checked = false;
                answer.Start();
                All(dialog).OfType<Button>().Single(b => b.Name == "buttonExport").PerformClick();

                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                Assert.Equal(new[] { first, third }, dialog.MapsToExport);
                Assert.Equal(target, dialog.TargetFilePath);
            }
        }
    }
}
