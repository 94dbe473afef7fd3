using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using MineTro.Data;
using Xunit;

namespace MineTro.Tests
{
    /// <summary>
    /// The presentation and printing jobs of MineTro.Gui whose code runs without WPF.
    /// </summary>
    public class PresentationPrintingTests
    {
        /// <summary>
        /// The older view marks the current presentation topic with a triangle above its text that pulses:
        /// each paint fades it by 8 down to 146, then it brightens again.
        /// </summary>
        [Fact]
        public void CurrentTopicMarkerStandsAboveTheTextAndPulses()
        {
            Type type = Type.GetType("MineTro.GUI.PresentationCurrentNodeAnimation, MineTro.Gui", true);
            dynamic animation = Activator.CreateInstance(type, true);
            Assert.False(animation.NeedRepaint);

            NMMapBranch root = NMMapsDoc.CreateDefaultDocument().Maps[0].Root;
            type.GetProperty("CurrentNode").SetValue(animation, root);
            RectangleF text = root.EnclosedTextArea.Bounds;
            RectangleF bounds = animation.Bounds;
            Assert.True(animation.NeedRepaint);
            Assert.Equal(new SizeF(15, 30), bounds.Size);
            Assert.Equal(text.Left + text.Width / 2, bounds.Left + 7.5f, 3);
            Assert.Equal(text.Top + 5, bounds.Bottom, 3);

            var alphas = new int[14];
            for (int i = 0; i < alphas.Length; i++) {
                using (var bitmap = new Bitmap(40, 50, PixelFormat.Format32bppArgb))
                using (Graphics g = Graphics.FromImage(bitmap)) {
                    g.TranslateTransform(5 - bounds.Left, 5 - bounds.Top);
                    animation.Paint(g, new Rectangle(0, 0, 40, 50));
                    g.Flush();
                    Color inside = bitmap.GetPixel(5 + 7, 5 + 17);
                    Assert.True(inside.R > 250 && inside.G < 5, inside.ToString());
                    alphas[i] = inside.A;
                }
            }

            Assert.Equal(new[] { 242, 234, 226, 218, 210, 202, 194, 186, 178, 170, 162, 154, 146, 154 }, alphas);
        }

        /// <summary>
        /// A map's page is the paper, turned for landscape, less the margins; the page size is in points.
        /// </summary>
        [Fact]
        public void PrintDictionaryGivesThePrintableAreaOfTheTurnedPaperLessTheMargins()
        {
            NMMap map = NMMapsDoc.CreateDefaultDocument().Maps[0];
            PrintDictionary print = PrintDictionary.FromDocument(map);
            print.PrinterPaperSize = new Size(850, 1100);
            print.MapMargins = new Margins(50, 50, 25, 75);

            print.MapLandscape = true;
            Assert.Equal(new Size(1000, 750), print.MapPrintableArea);
            Assert.Equal(new SizeF(720, 540), print.GetPageSize());

            print.MapLandscape = false;
            Assert.Equal(new Size(750, 1000), print.MapPrintableArea);
        }
    }
}
