using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using MineTro.Data;
using MineTro.GUI;
using MineTro.GUI.ImportExports;
using Xunit;

namespace MineTro.Tests
{
    public class OlderUiTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "OlderUiTests_" + Guid.NewGuid().ToString("N"));

        public OlderUiTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>An older map with a central topic and two branches; the older views' tests use it too.</summary>
        internal static NMMap NewMap()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            map.Root.EnclosedTextArea.Text.String = "Plan";
            map.Root.CreateChild(doc.GraphicClassIdentifier, "Budget", PointF.Empty);
            map.Root.CreateChild(doc.GraphicClassIdentifier, "Team", PointF.Empty);
            return map;
        }

        static string TextOf(NMMapBranch branch)
        {
            return branch.EnclosedTextArea.Text.String;
        }

        class PngExport : ImageExports
        {
            public PngExport() : base(ImageExportType.Png)
            {
            }

            public void Write(NMMap map, string file)
            {
                SaveFile(map, file);
            }
        }

        static bool IsBlank(Bitmap bitmap)
        {
            Color first = bitmap.GetPixel(0, 0);
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (bitmap.GetPixel(x, y) != first)
                        return false;
            return true;
        }

        [Fact]
        public void MapIsDrawnIntoABitmapThatIsNotBlank()
        {
            using (Bitmap bitmap = Map2Image.ToBitmap(NewMap(), false))
                Assert.False(IsBlank(bitmap));
        }

        [Fact]
        public void PrintedMapMarksOneOfItsPages()
        {
            var element = new MineTro.GUI.Printing.NMMapPrintElement { Map = NewMap() };
            element.PageLayout.PrintMargins = new System.Drawing.Printing.Margins(50, 50, 50, 50);
            bool marked = false;
            using (var page = new Bitmap(850, 1100))
            using (Graphics g = Graphics.FromImage(page))
            {
                // as the print document does: each page in turn until the element has none left
                element.Reset();
                for (int pages = 0; pages < 20 && element.MoveMext(); pages++)
                {
                    GraphicsState state = g.Save();
                    g.Clear(Color.White);
                    element.PrintPage(new System.Drawing.Printing.PrintPageEventArgs(g, new Rectangle(50, 50, 750, 1000), new Rectangle(0, 0, 850, 1100), null));
                    g.Restore(state);
                    marked |= !IsBlank(page);
                }
            }
            Assert.True(marked);
        }

        [Fact]
        public void ImageExportWritesAPngFile()
        {
            string file = Path.Combine(_folder, "plan.png");
            var export = new PngExport();
            export.Write(NewMap(), file);

            using (Image image = Image.FromFile(file))
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, image.RawFormat);

            // the same exporter draws the next map afresh
            NMMap other = NewMap();
            other.Root.CreateChild(other.Document.GraphicClassIdentifier, "Costs", PointF.Empty);
            string otherFile = Path.Combine(_folder, "other.png");
            export.Write(other, otherFile);
            Assert.NotEqual(File.ReadAllBytes(file), File.ReadAllBytes(otherFile));
        }

        [Fact]
        public void PdfExportWritesAPageForEachMap()
        {
            string file = Path.Combine(_folder, "plan.pdf");
            PdfExport.ExportToFile(NewMap(), file, true);

            using (var pdf = PdfSharp.Pdf.IO.PdfReader.Open(file, PdfSharp.Pdf.IO.PdfDocumentOpenMode.ReadOnly))
                Assert.Equal(1, pdf.PageCount);
        }

        [Fact]
        public void MapCopiedAsRtfHoldsItsBranchTextsAsParagraphs()
        {
            string rtf = RtfExports.ToRtf(NewMap(), MineTro.Data.TX_INCL.All);

            Assert.StartsWith(@"{\rtf1", rtf);
            Assert.Equal(3, rtf.Split(new[] { @"\par}" }, StringSplitOptions.None).Length - 1);
            Assert.True(new[] { "Plan", "Budget", "Team" }.All(rtf.Contains));
        }

        [Fact]
        public void OpmlOutlineIsReadIntoBranches()
        {
            string file = Path.Combine(_folder, "trip.opml");
            File.WriteAllText(file, "<opml version=\"2.0\"><head><title>Plans</title></head><body>"
                + "<outline text=\"Trip\"><outline text=\"Flights\"><outline text=\"Book seats\"/></outline><outline text=\"Hotel\"/><outline text=\"Visa\"/></outline>"
                + "</body></opml>");

            NMMapBranch root = new OpmlReader().LoadFile(file).Maps.Single().Root;

            Assert.Equal("Trip", TextOf(root));
            Assert.Equal(new[] { "Flights", "Hotel", "Visa" }, root.Children.Select(TextOf));
            Assert.Equal("Book seats", TextOf(root.Children[0].Children.Single()));
        }

        [Fact]
        public void FileThatIsNotOpmlGivesNoDocument()
        {
            string file = Path.Combine(_folder, "notes.xml");
            File.WriteAllText(file, "<notes><note>Plan</note></notes>");

            Assert.Null(new OpmlReader().LoadFile(file));
        }
    }
}
