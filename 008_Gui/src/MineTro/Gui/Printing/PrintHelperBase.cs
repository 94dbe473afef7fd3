/*
 * Base class for printing. It reads page geometry from a print queue, builds header and footer
 * elements from settings with placeholder substitution, and passes pages to a subclass. Print
 * first fills page size, printable size and margins through CalculatePageInfomations, which calls
 * the subclass's GetPageSize, then runs the subclass's DoPrint, so PrintQueue must be set before
 * Print. A shared dictionary maps placeholder tokens to text: date and time tokens are filled at
 * construction, and page tokens are overwritten each time a header or footer is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Printing;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using MineTro.Data;
using System.Diagnostics;
using System.IO.Packaging;
using System.Windows.Xps.Serialization;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;

namespace MineTro.Gui.Printing
{
	public abstract class PrintHelperBase
	{
		/// <summary>
		/// Space between the page edge and the imageable area; all zero when the printer reports no
		/// imageable area.
		/// </summary>
		protected Thickness _margin;
		/// <summary>
		/// Size that content is laid out against; equals _pageSize when no imageable area is
		/// reported.
		/// </summary>
		protected Size _printablePageSize;
		protected Size _pageSize;
		protected PrintSettings _printSetting;
		protected IFontSetProvider _fontSetProvider;

		/// <summary>
		/// Maps each placeholder token to its replacement text for ConvertToFieldValue.
		/// </summary>
		private Dictionary<String, String> _fieldValues;
		private bool _printBackground;
		private bool _hideTopicText;
		private PrintQueue _printQueue;
		private System.Windows.Controls.PrintDialog _printDialog;
		private bool _isCanceled;
		private bool _inPreview;

		protected abstract void DoPrint(XpsDocumentWriter writer);
		protected abstract Size GetPageSize();

		public bool PrintBackground
		{
			get { return _printBackground; }
			set { _printBackground = value; }
		}

		public bool HideTopicText
		{
			get { return _hideTopicText; }
			set { _hideTopicText = value; }
		}

		public PrintQueue PrintQueue
		{
			get { return _printQueue; }
			set { _printQueue = value; }
		}

		public bool IsCanceled
		{
			get { return _isCanceled; }
			set { _isCanceled = value; }
		}

		public bool InPreview
		{
			get { return _inPreview; }
			set { _inPreview = value; }
		}

		public PrintHelperBase(PrintSettings printSetting, IFontSetProvider fontProvider)
		{
			_printSetting = printSetting;
			_fontSetProvider = fontProvider;
			_fieldValues = new Dictionary<String, String>();
			// Date and time are captured once here, so they show when the helper was created, not
			// when each page prints.
			InitTimeFieldValue();
		}

		public void Print(XpsDocumentWriter writer)
		{
			// Geometry must exist before DoPrint, which reads _printablePageSize.
			CalculatePageInfomations();
			DoPrint(writer);
		}

		private void InitTimeFieldValue()
		{
			AddOrSetFieldValue("NM_date", DateTime.Now.ToShortDateString());
			// Both this token and NM_date get the short date; only NM_siglafulldate gets the long
			// form.
			AddOrSetFieldValue("NM_fulldate", DateTime.Now.ToShortDateString());
			AddOrSetFieldValue("NM_siglafulldate", DateTime.Now.ToLongDateString());

			AddOrSetFieldValue("NM_heure", DateTime.Now.ToShortTimeString());
			AddOrSetFieldValue("NM_zonehoraire", TimeZoneInfo.Local.DisplayName);
		}

		protected void PrintDirectly(UIElement visual, String title)
		{
			// In preview nothing is sent to the printer; only the caller's writer receives pages.
			if (InPreview)
			{
				return;
			}
			// A new dialog is created on each call and given the queue's user ticket, so paper
			// size and orientation match.
			_printDialog = new System.Windows.Controls.PrintDialog { PrintTicket = PrintQueue.UserPrintTicket, PrintQueue = PrintQueue };
			_printDialog.PrintVisual(visual, title);
		}

		public void AddOrSetFieldValue(String fieldName, String value)
		{
			// An existing token is overwritten, so repeated page-number updates never fail on
			// duplicate keys.
			if (_fieldValues.ContainsKey(fieldName))
			{
				_fieldValues[fieldName] = value;
				return;
			}
			_fieldValues.Add(fieldName, value);
		}

		private String ConvertToFieldValue(String text)
		{
			String convertedText = text;
			// Plain substring replacement for each token in turn, e.g. "Page NM_num_page_NM of
			// NM_nb_pages_NM" becomes "Page 2 of 5"; text with no tokens comes back unchanged.
			foreach (String field in _fieldValues.Keys)
			{
				convertedText = convertedText.Replace(field, _fieldValues[field]);
			}
			return convertedText;
		}

		protected void CalculatePageInfomations()
		{
			// An extra inset for each side, zero on all sides here; it is subtracted from the
			// imageable extent and added to the margins.
			Thickness defaultPageMagin = new Thickness(0, 0, 0, 0);

			_pageSize = GetPageSize();

			// Capabilities for the current ticket; the imageable area can be null, and then the
			// full page size is kept with zero margins.
			PageImageableArea imageableArea = PrintQueue.GetPrintCapabilities(PrintQueue.UserPrintTicket).PageImageableArea;
			_printablePageSize = _pageSize;
			_margin = new Thickness(0, 0, 0, 0);

			if (imageableArea == null)
			{
				return;
			}

			_printablePageSize = new Size(imageableArea.ExtentWidth - defaultPageMagin.Left - defaultPageMagin.Right, imageableArea.ExtentHeight - defaultPageMagin.Top - defaultPageMagin.Bottom);
			// Margins come from origin and extent: a page 816 wide with origin 24 and extent 768
			// gives a left margin of 24 and a right of 816 - 768 - 24 = 24.
			_margin = new Thickness(
				imageableArea.OriginWidth + defaultPageMagin.Left,
				imageableArea.OriginHeight + defaultPageMagin.Top,
				_pageSize.Width - imageableArea.ExtentWidth - imageableArea.OriginWidth - defaultPageMagin.Left - defaultPageMagin.Right,
				_pageSize.Height - imageableArea.ExtentHeight - imageableArea.OriginHeight - defaultPageMagin.Top - defaultPageMagin.Bottom);
		}

		protected FrameworkElement CreateHeaderOrFooter(Boolean isHeader, Double width, int pageNumber, int pageCount)
		{
			// Picks the header or footer settings, then delegates with this helper's font
			// provider.
			FooterOrHeaderSettings setting = isHeader ? _printSetting.HeaderSettings : _printSetting.FooterSettings;
			return CreateHeaderOrFooter(isHeader, width, pageNumber, pageCount, setting, _fontSetProvider);
		}

		public FrameworkElement CreateHeaderOrFooter(Boolean isHeader, Double width, int pageNumber, int pageCount, FooterOrHeaderSettings setting, IFontSetProvider fontSetProvider)
		{
			// Page tokens are written into the shared dictionary before the parts are converted,
			// so each element shows its own numbers and the last values stay for later calls.
			AddOrSetFieldValue("NM_num_page_NM", pageNumber.ToString());
			AddOrSetFieldValue("NM_nb_pages_NM", pageCount.ToString());
			Grid grid = new Grid();
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.Width = width;

			// The image sits above the text in a header and below it in a footer, so the image is
			// at the outer page edge.
			Int32 imageRow = isHeader ? 0 : 1;
			Int32 nonImageRow = isHeader ? 1 : 0;
			// Text on the page-edge side gets 10 units of space, or 3 when an image already
			// occupies that edge; the inner side gets 5.
			Int32 topMargin = isHeader ? ((String.IsNullOrEmpty(setting.ImageResourceID) ? 10 : 3)) : 5;
			Int32 bottomMargin = isHeader ? 5 : ((String.IsNullOrEmpty(setting.ImageResourceID) ? 10 : 3));
			// With no column definitions, all parts share one cell and are set apart only by
			// horizontal alignment; null or empty parts are skipped.
			if (!String.IsNullOrEmpty(setting.LeftPart))
			{
				TextBlock left = new TextBlock
				{
					FontFamily = setting.Font.GetFontFamily(fontSetProvider),
					TextWrapping = TextWrapping.Wrap,
					Margin = new Thickness(10, topMargin, 5, bottomMargin),
					TextAlignment = TextAlignment.Left,
					Text = ConvertToFieldValue(setting.LeftPart),
					HorizontalAlignment = HorizontalAlignment.Left,
				};
				Grid.SetRow(left, nonImageRow);
				grid.Children.Add(left);
			}
			if (!String.IsNullOrEmpty(setting.CenterPart))
			{
				TextBlock center = new TextBlock
				{
					FontFamily = setting.Font.GetFontFamily(fontSetProvider),
					TextWrapping = TextWrapping.Wrap,
					Margin = new Thickness(5, topMargin, 5, bottomMargin),
					TextAlignment = TextAlignment.Center,
					Text = ConvertToFieldValue(setting.CenterPart),
					HorizontalAlignment = HorizontalAlignment.Center
				};
				Grid.SetRow(center, nonImageRow);
				grid.Children.Add(center);
			}
			if (!String.IsNullOrEmpty(setting.RightPart))
			{
				TextBlock right = new TextBlock
				{
					FontFamily = setting.Font.GetFontFamily(fontSetProvider),
					TextWrapping = TextWrapping.Wrap,
					Margin = new Thickness(5, topMargin, 10, bottomMargin),
					TextAlignment = TextAlignment.Right,
					Text = ConvertToFieldValue(setting.RightPart),
					HorizontalAlignment = HorizontalAlignment.Right
				};
				Grid.SetRow(right, nonImageRow);
				grid.Children.Add(right);
			}
			if (!String.IsNullOrEmpty(setting.ImageResourceID))
			{
				// Display height is capped at 170: a 400-pixel-tall image shows 170 tall, while a
				// 120-pixel one keeps 120; Uniform stretch keeps the aspect ratio.
				BitmapImage image = ImageHelper.GetBitmapImage(setting.ImageResourceID);
				Image imageControl = new Image
				{
					Source = image,
					Stretch = System.Windows.Media.Stretch.Uniform,
					Height = Math.Min(image.PixelHeight, 170),
					Margin = new Thickness(10, 3, 10, 3)
				};
				Grid.SetRow(imageControl, imageRow);
				Grid.SetColumnSpan(imageControl, 3);
				// Left and Center map directly; any other position aligns right.
				imageControl.HorizontalAlignment = setting.ImagePosition == HeaderFooterImagePosition.Left ? HorizontalAlignment.Left : setting.ImagePosition == HeaderFooterImagePosition.Center ?
					HorizontalAlignment.Center : HorizontalAlignment.Right;
				imageControl.VerticalAlignment = VerticalAlignment.Center;
				grid.Children.Add(imageControl);
			}
			// Measured at a fixed width and a very large height, so callers can rely on
			// ActualHeight when subtracting it from the page height.
			grid.Measure(new Size(width, 10000));
			grid.Arrange(new Rect(grid.DesiredSize));
			grid.UpdateLayout();
			return grid;
		}

		protected static void CheckMemory()
		{
			long memoryUsage = Process.GetCurrentProcess().WorkingSet64;

			// Collection is forced only when the working set exceeds 400 MiB (419,430,400 bytes).
			if (memoryUsage > 400 * 1024 * 1024)
			{
				Utils.GCHelper.ForceGC();
			}
		}
	}
}
