// Stand-in for PdfSharp.Xps (not served by any registry): converts an XPS file to PDF with PDFsharp.
// Each fixed page of the chosen document of the XPS file is rendered to an image, and the image
// fills one page of the PDF, of the fixed page's size.
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdfSharp.Xps
{
	public static class XpsConverter
	{
		/// <summary>The resolution the pages are rendered at.</summary>
		const double Dpi = 150;

		/// <summary>
		/// Writes the pages of the document at documentIndex in the XPS file's document sequence
		/// to a new PDF file.
		/// </summary>
		public static void Convert(string xpsPath, string pdfPath, int documentIndex)
		{
			using (var xps = new XpsDocument(xpsPath, FileAccess.Read))
			using (var pdf = new PdfDocument())
			{
				FixedDocument document = xps.GetFixedDocumentSequence().References[documentIndex].GetDocument(false);
				foreach (PageContent content in document.Pages)
				{
					FixedPage fixedPage = content.GetPageRoot(false);
					var size = new Size(fixedPage.Width, fixedPage.Height);
					fixedPage.Measure(size);
					fixedPage.Arrange(new Rect(size));
					fixedPage.UpdateLayout();

					var bitmap = new RenderTargetBitmap((int)(size.Width * Dpi / 96), (int)(size.Height * Dpi / 96), Dpi, Dpi, PixelFormats.Pbgra32);
					bitmap.Render(fixedPage);
					var encoder = new PngBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(bitmap));

					PdfPage page = pdf.AddPage();
					page.Width = XUnit.FromPoint(size.Width * 72 / 96);
					page.Height = XUnit.FromPoint(size.Height * 72 / 96);
					using (var png = new MemoryStream())
					{
						encoder.Save(png);
						png.Position = 0;
						using (XImage image = XImage.FromStream(png))
						using (XGraphics graphics = XGraphics.FromPdfPage(page))
						{
							graphics.DrawImage(image, 0, 0, page.Width, page.Height);
						}
					}
				}

				pdf.Save(pdfPath);
			}
		}
	}
}
