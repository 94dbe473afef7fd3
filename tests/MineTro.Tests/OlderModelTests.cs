using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MineTro.Data;
using MineTro.Data.Graphics;
using MineTro.Utils.IO.Compression;
using Xunit;

namespace MineTro.Tests
{
    public class OlderModelTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "OlderModelTests_" + Guid.NewGuid().ToString("N"));

        public OlderModelTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        static string TextOf(NMMapBranch branch)
        {
            return branch.EnclosedTextArea.Text.String;
        }

        static NMMapBranch Find(NMMap map, string text)
        {
            return map.AllBranches(false).Single(b => TextOf(b) == text);
        }

        static IEnumerable<NMMapBranch> PreOrder(NMMapBranch branch)
        {
            return new[] { branch }.Concat(branch.Children.SelectMany(PreOrder));
        }

        static NMMapsDoc NewDocument(out NMMapBranch root)
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            root = doc.Maps[0].Root;
            root.EnclosedTextArea.Text.String = "Plan";
            NMMapBranch budget = root.CreateChild(GRAPHIC_CLASS.LINE, "Budget", PointF.Empty);
            budget.CreateChild(GRAPHIC_CLASS.LINE, "Q3", PointF.Empty);
            root.CreateChild(GRAPHIC_CLASS.LINE, "Team", PointF.Empty);
            return doc;
        }

        [Fact]
        public void SavedDocumentImportsBackWithTheSameBranchTexts()
        {
            NMMapBranch root;
            NMMapsDoc doc = NewDocument(out root);
            root.EnclosedTextArea.Text.Bold = true;
            var indent = new PowerGui.Text.LineStyle { FirstLineIndent = 12 };
            root.EnclosedTextArea.Text.Text.ApplyLineStyles(0, 4, indent.ToHastable(PowerGui.Text.LineStyleFlag.FirstLineIndent));
            doc.DisplayingBoundaries = false;
            doc.AdditionalData.SetValue("plugin.owner", "Anna");
            doc.Maps[0].BranchHideLevel = 1;
            string path = Path.Combine(_folder, "plan.nm");
            doc.Save(path, true);

            var import = new NMDocumentImport();
            Assert.True(import.CanImportDocument(path));
            NMMapsDoc loaded = import.ImportDocument(path);

            NMMapBranch loadedRoot = loaded.Maps.Single().Root;
            Assert.Equal("Plan", TextOf(loadedRoot));
            Assert.True(loadedRoot.EnclosedTextArea.Text.Bold);
            Assert.Equal(12, loadedRoot.EnclosedTextArea.Text.Text.LineStyle.GetAttribute(0, PowerGui.Text.LineStyleFlag.FirstLineIndent));
            Assert.Equal(root.Children.Select(TextOf), loadedRoot.Children.Select(TextOf));
            Assert.Equal("Q3", TextOf(Find(loaded.Maps[0], "Budget").Children.Single()));
            Assert.False(loaded.DisplayingBoundaries);
            Assert.Equal("Anna", loaded.AdditionalData.GetValue<string>("plugin.owner"));
            Assert.Equal(1, loaded.Maps[0].BranchHideLevel);
        }

        [Fact]
        public void FileOfAnotherVersionIsRefused()
        {
            string package = Path.Combine(_folder, "package");
            Directory.CreateDirectory(Path.Combine(package, "MineTro"));
            File.WriteAllText(Path.Combine(package, "MineTro", "fileVersion.txt"), "3.0");
            File.WriteAllText(Path.Combine(package, "MineTro", "Contents.xml"), "<NMMapsDoc />");
            string path = Path.Combine(_folder, "old.nm");
            using (Stream output = File.Create(path))
                TarGz.Compress(package, output);

            var import = new NMDocumentImport();
            Assert.False(import.CanImportDocument(path));
            Assert.Throws<ApplicationException>(() => import.ImportDocument(path));
        }

        [Fact]
        public void FileOfRandomBytesIsNotImportable()
        {
            var bytes = new byte[4096];
            new Random(12).NextBytes(bytes);
            string path = Path.Combine(_folder, "template.nm");
            File.WriteAllBytes(path, bytes);

            Assert.False(new NMDocumentImport().CanImportDocument(path));
        }

        [Fact]
        public void TextExportPutsEachBranchOnAnIndentedLine()
        {
            NMMapBranch root;
            NMMapsDoc doc = NewDocument(out root);

            doc.Maps[0].DisplayingOutlineNumbers = false;

            PowerGui.Text.Document text = doc.Maps[0].ToTextDocument(new TextExportOption());

            string[] lines = text.ToString().Split('\n');
            Assert.Equal(PreOrder(root).Select(TextOf), lines);
            Assert.Equal(lines.Select(line => line == "Plan" ? 0 : line == "Q3" ? 40 : 20), Enumerable.Range(0, text.LineCount)
                .Select(line => (int)text.LineStyle.GetAttribute(line, PowerGui.Text.LineStyleFlag.FirstLineIndent)));
        }

        [Fact]
        public void ScreenplayOfABranchIsWrittenAsTypedLines()
        {
            NMMapBranch root;
            NewDocument(out root);
            NMMapBranch budget = Find(root.Map, "Budget");
            var script = new PowerGui.Text.Document("INT. OFFICE\nAnna counts.");
            script.ApplyLineStyles(0, 1, new System.Collections.Hashtable { { "ScreenWritingTypeKey", "Scene" } });
            script.ApplyLineStyles(12, 1, new System.Collections.Hashtable { { "ScreenWritingTypeKey", "Action" } });
            budget.ScreenwriterText.SetText(script);

            string xml = XDocument.Parse(budget.XmlCopy()).Descendants("screenWriterText").Single().Value;

            var lines = XDocument.Parse(xml).Root.Elements("SWElement")
                .Select(e => e.Element("type").Value + ":" + e.Element("string").Value);
            Assert.Equal(new[] { "Scene:INT. OFFICE", "Action:Anna counts." }, lines);
            Assert.Equal("INT. OFFICE", NMMapBranch.FromXmlCopy(budget.XmlCopy()).ScreenwriterScenes.Single().TrimEnd('\n'));
        }

        [Fact]
        public void SavedThemeAppliesItsFontsToTheMap()
        {
            NMMapBranch root;
            NMMapsDoc doc = NewDocument(out root);
            var stream = new MemoryStream();
            using (var writer = System.Xml.XmlWriter.Create(stream))
                MineTro.Data.Styles.Theme.DefaultTheme.WriteXml(writer);
            stream.Position = 0;
            MineTro.Data.Styles.Theme theme = MineTro.Data.Styles.Theme.Load(stream);

            theme.ApplyStyle(doc.Maps[0]);

            Assert.Equal(MineTro.Data.Styles.Theme.DefaultTheme.NMThemeID, doc.Maps[0].Theme.NMThemeID);
            Assert.Equal(20f, root.EnclosedTextArea.Text.FontSize);
            Assert.Equal(16f, Find(root.Map, "Team").EnclosedTextArea.Text.FontSize);
            Assert.Equal(12f, Find(root.Map, "Q3").EnclosedTextArea.Text.FontSize);
        }
    }
}
