using System;
using System.Drawing;
using System.IO;
using System.Linq;
using MineTro.Data;
using MineTro.Data.Graphics;
using Xunit;

namespace MineTro.Tests
{
    // UpgradeConverter is an IFileConverter, whose icon is a WPF UIElement, and the current model's
    // maps build WPF styles (reading a current package's version goes through WPF-typed values
    // too), so under Mono the test goes as far as the upgrade check on an older file and the read
    // of the older document that the converter starts from.
    public class UpgradeTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "UpgradeTests_" + Guid.NewGuid().ToString("N"));

        public UpgradeTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void OlderDocumentHasNoCurrentMetadataAndReadsBackForTheUpgrade()
        {
            NMMapsDoc older = NMMapsDoc.CreateDefaultDocument();
            NMMapBranch root = older.Maps[0].Root;
            root.EnclosedTextArea.Text.String = "Plan";
            NMMapBranch budget = root.CreateChild(GRAPHIC_CLASS.LINE, "Budget", PointF.Empty);
            var note = new NMAttachedText();
            note.Text.String = "Ask Anna\nby Friday";
            budget.BranchNotes.Add(note);
            string path = Path.Combine(_folder, "plan.nm");
            older.Save(path, true);

            using (FileStream stream = File.OpenRead(path))
                Assert.Null(Document.LoadMetadata(stream));

            NMMapBranch read = new NMDocumentImport().ImportDocument(path).Maps.Single().Root.Children.Single();
            Assert.Equal("Budget", read.EnclosedTextArea.Text.String);
            Assert.Equal("Ask Anna\nby Friday", read.BranchNotes.Single().Text.String);
        }
    }
}
