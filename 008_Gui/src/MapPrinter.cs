/*
 * Prints one or more mind maps to an XPS writer. Each map is either shrunk onto a single sheet or
 * split into a grid of at most PagesWide by PagesTall sheets. DoPrint first builds a laid-out
 * MapVisual for every map and uses CalculatePageCount to find each map's first page number and the
 * job's total page count. It then hands each visual to PrintMap, which places the header, footer
 * and map slices on canvases and writes them through one batch collator. The base class supplies
 * the page size, printable size, margins and print settings that these methods share, and
 * IsCanceled is checked before each map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps;
using MineTro;
using MineTro.Data;
using MineTro.Gui.Printing;
using MineTro.Gui.View;
using System.Windows.Documents.Serialization;

class MapPrinter : PrintHelperBase
{
	/// <summary>
	/// Maps to print, in print order; their count is the map total shown in document-based headers
	/// and footers.
	/// </summary>
	Map[] _maps;
	/// <summary>
	/// Upper limits on sheets across and down per map; when both are 1, each map is scaled onto one
	/// sheet instead of being tiled.
	/// </summary>
	public int PagesWide { get; set; }
	public int PagesTall { get; set; }

	public bool IsLandscape { get; set; }

	public MapPrinter(PrintSettings setting, IFontSetProvider fontSetProvider, Map[] maps)
		: base(setting, fontSetProvider)
	{
		this._maps = maps;
	}

	/// <summary>
	/// Takes the media size from the user's print ticket and swaps its sides for landscape, so a
	/// 816x1056 portrait size becomes 1056x816.
	/// </summary>
	protected override Size GetPageSize()
	{
		var size = new Size((double)PrintQueue.UserPrintTicket.PageMediaSize.Width, (double)PrintQueue.UserPrintTicket.PageMediaSize.Height);
		if (IsLandscape)
		{
			size = new Size(size.Height, size.Width);
		}
		return size;
	}

	protected override void DoPrint(XpsDocumentWriter writer)
	{
		// The culture is switched to invariant for the whole job and restored in the finally
		// block, also after cancellation or an exception.
		CultureInfo oldCulture = Thread.CurrentThread.CurrentCulture;
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

		try
		{
			bool singlePage = (PagesTall == 1 && PagesWide == 1);

			// First pass: every visual is built and every page number assigned before anything is
			// written, so page-based headers can show the total page count.
			var visuals = new List<MapVisual>();
			var visual2PageIndex = new Dictionary<MapVisual, int>();
			int totalPageCount = 0;
			foreach (var map in _maps)
			{
				if (IsCanceled)
					return;

				// Attaches the HideTopicText option to this map under a key read from resources;
				// ContextRelatedProperty.ClearData after each printed map drops it again.
				ContextRelatedProperty.SetValue(map, ResourceStrings.GetDecodedString(32204), HideTopicText);
				
				TopicNode[] originalSelection;
				TopicNode[] originalEdgeSelection;
				// Deselects topics and link lines so selection highlights are not rendered into
				// the printout.
				StoreAndClearSelection(map.RootTopic, out originalSelection, out originalEdgeSelection);
				
				var imageVisual = CreateMapVisual(map);
				visuals.Add(imageVisual);
				// Page numbers are 1-based: the first map starts at 1, and if it is tiled 2 rows
				// by 2 columns, the next map starts at 5.
				visual2PageIndex.Add(imageVisual, totalPageCount + 1);
				if (singlePage)
				{
					totalPageCount++;
				}
				else
				{
					Rect drawRect;
					Size originalPageSize;
					Size pageContentSize;

					int numberOfPages;
					int numberOfPagesPerSheetWidth;
					CalculatePageCount(imageVisual, out numberOfPages, out numberOfPagesPerSheetWidth, out originalPageSize, out pageContentSize, out drawRect);

					// A tiled map adds rows times columns sheets to the total.
					totalPageCount += numberOfPages * numberOfPagesPerSheetWidth;
				}
			}

			// Second pass: every page goes into one collator batch; on cancellation the loop
			// breaks, but EndBatchWrite still runs.
			VisualsToXpsDocument collator = (VisualsToXpsDocument)writer.CreateVisualsCollator();
			collator.BeginBatchWrite();

			int mapIndex = 1;
			foreach (MapVisual mapVisual in visuals)
			{
				try
				{
					if (IsCanceled)
						break;

					PrintMap(collator, mapVisual, mapIndex, _maps.Length, visual2PageIndex[mapVisual], totalPageCount);

					mapIndex++;
				}
				finally
				{
					// Runs after each map, even if printing it throws.
					ContextRelatedProperty.ClearData();
				}
			}

			collator.EndBatchWrite();
		}
		finally
		{
			Thread.CurrentThread.CurrentCulture = oldCulture;
		}
	}

	/// <summary>
	/// Writes one map, tiled over numberOfPages rows and numberOfPagesPerSheetWidth columns, or on
	/// one sheet when both limits are 1. mapIndex and mapCount number document-based headers and
	/// footers; startPageIndex and totalPageCount number page-based ones on tiled sheets.
	/// </summary>
	private void PrintMap(VisualsToXpsDocument collator, MapVisual mapVisual, int mapIndex, int mapCount, int startPageIndex, int totalPageCount)
	{
		bool singlePage = (PagesTall == 1 && PagesWide == 1);

		if (!singlePage)
		{
			int numberOfPages;
			int numberOfPagesPerSheetWidth;
			Rect printPageRect;
			Size originalPageSize;
			Size pageContentSize;
			// Repeats the first pass's layout; printPageRect is the slice of the large canvas that
			// each sheet shows.
			CalculatePageCount(mapVisual, out numberOfPages, out numberOfPagesPerSheetWidth, out originalPageSize, out pageContentSize, out printPageRect);

			Rect drawRect = mapVisual.GetContentBounds();

			// printPage is one large canvas covering the whole grid; document-based headers and
			// footers are placed on it once, at its top and bottom, while page-based ones are
			// added to each sheet below.
			Canvas printPage = new Canvas();
			printPage.Width = originalPageSize.Width;
			printPage.Height = originalPageSize.Height;

			if (_printSetting.HeaderSettings.IsDocumentBased)
			{
				FrameworkElement headerControlForPage2 = CreateHeaderOrFooter(true, printPage.Width, mapIndex, mapCount);
				printPage.Children.Add(headerControlForPage2);
				// Moves every slice down on its sheet by the header height.
				printPageRect.Y += headerControlForPage2.ActualHeight;
			}
			if (_printSetting.FooterSettings.IsDocumentBased)
			{
				FrameworkElement footerControlForPage2 = CreateHeaderOrFooter(false, printPage.Width, mapIndex, mapCount);
				printPage.Children.Add(footerControlForPage2);
				Canvas.SetTop(footerControlForPage2, (printPage.Height - footerControlForPage2.ActualHeight));
				footerControlForPage2 = null;
			}

			var transform = new TransformGroup();
			// Fits the content bounds into the content area less 4 units and never enlarges:
			// bounds of 2000x500 in a 1000x1300 area give min(1, 996/2000, 1296/500) = 0.498.
			double scaleX = (pageContentSize.Width - 4) / drawRect.Width;
			double scaleY = (pageContentSize.Height - 4) / drawRect.Height;

			double scale = Math.Min(1, Math.Min(scaleX, scaleY));
			transform.Children.Add(new ScaleTransform(scale, scale, 0, 0));
			
			mapVisual.RenderTransform = transform;

			ScrollViewer pageViewer = new ScrollViewer() { Content = mapVisual, Height = pageContentSize.Height, Width = pageContentSize.Width, VerticalScrollBarVisibility = ScrollBarVisibility.Hidden, HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden };
			pageViewer.Padding = new Thickness(0);

			pageViewer.Arrange(new Rect(pageContentSize));
			pageViewer.UpdateLayout();
			// Scrolls by the scaled top-left of the content minus half of the width and height
			// left unused by the scaled content.
			pageViewer.ScrollBy(drawRect.TopLeft.ToVector() * scale - new Vector((pageContentSize.Width - drawRect.Width * scale) / 2, (pageContentSize.Height - drawRect.Height * scale) / 2));
			printPage.Children.Add(pageViewer);

			printPage.Arrange(new Rect(0, 0, printPage.Width, printPage.Height));

			// Each sheet scrolls printPage to its grid cell; with 500x650 slices, row 1, column 1
			// scrolls to (500, 650).
			for (int height = 0; height < numberOfPages; height++)
			{
				for (int width = 0; width < numberOfPagesPerSheetWidth; width++)
				{
					double x = width * printPageRect.Width;
					double y = height * printPageRect.Height;

					ScrollViewer scrollViewer = new ScrollViewer() { Content = printPage, Height = printPageRect.Height, Width = printPageRect.Width, VerticalScrollBarVisibility = ScrollBarVisibility.Hidden, HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden };
					scrollViewer.Padding = new Thickness(0);

					scrollViewer.Arrange(new Rect(_printablePageSize));
					scrollViewer.UpdateLayout();
					scrollViewer.ScrollBy(new Vector(x, y));

					Canvas pageHost = new Canvas();
					pageHost.Children.Add(scrollViewer);
					Canvas.SetLeft(scrollViewer, printPageRect.Left);
					Canvas.SetTop(scrollViewer, printPageRect.Top);

					//Add Header and footer
					if (!_printSetting.HeaderSettings.IsDocumentBased)
					{
						// Numbers sheets row by row: with start 5 and 2 columns, row 1, column 0
						// is 5 + 1*2 + 0 = 7.
						FrameworkElement headerControlForPage = CreateHeaderOrFooter(true, _printablePageSize.Width, startPageIndex + height * numberOfPagesPerSheetWidth + width, totalPageCount);
						Canvas.SetLeft(headerControlForPage, _margin.Left);
						Canvas.SetTop(headerControlForPage, _margin.Top);
						pageHost.Children.Add(headerControlForPage);
						
						// Pushes the slice below the per-page header, replacing the top set above.
						Canvas.SetTop(scrollViewer,headerControlForPage.ActualHeight+_margin.Top);
					}

					if (!_printSetting.FooterSettings.IsDocumentBased)
					{
						FrameworkElement footerControlForPage = CreateHeaderOrFooter(false, _printablePageSize.Width, startPageIndex + height * numberOfPagesPerSheetWidth + width, totalPageCount);
						Canvas.SetLeft(footerControlForPage, _margin.Left);
						Canvas.SetTop(footerControlForPage, _printablePageSize.Height - footerControlForPage.ActualHeight);
						pageHost.Children.Add(footerControlForPage);
					}

					pageHost.Arrange(new Rect(_pageSize));
					pageHost.Width = _pageSize.Width;
					pageHost.Height = _pageSize.Height;
					pageHost.UpdateLayout();

					PrintDirectly(pageHost, mapVisual.Map.Document.Title);

					collator.Write(pageHost, PrintQueue.UserPrintTicket);

					// Detaches printPage so it can become the content of the next sheet's
					// ScrollViewer, because a WPF element can have only one logical parent.
					scrollViewer.Content = null;
				}
			}
		}
		else
		{
			// page with header and footer
			FrameworkElement headerControlForPage = null;
			// Single sheet: the header and footer get the map index and count, and the map is
			// shrunk to fit between them.
			FrameworkElement footerControlForPage = null;

			// present page size.
			Size printSize = _printablePageSize;

			// draw image rect
			Rect drawRect = mapVisual.GetContentBounds();

			Canvas printPage = new Canvas();

			headerControlForPage = CreateHeaderOrFooter(true, _printablePageSize.Width, mapIndex, mapCount);
			Canvas.SetTop(headerControlForPage, _margin.Top);
			Canvas.SetLeft(headerControlForPage, _margin.Left);
			printPage.Children.Add(headerControlForPage);

			footerControlForPage = CreateHeaderOrFooter(false, _printablePageSize.Width, mapIndex, mapCount);
			Canvas.SetTop(footerControlForPage, _printablePageSize.Height - footerControlForPage.ActualHeight + _margin.Top);
			Canvas.SetLeft(footerControlForPage, _margin.Left);
			printPage.Children.Add(footerControlForPage);

			// The map area is the printable size minus the header and footer heights.
			printSize = new Size(_printablePageSize.Width, _printablePageSize.Height - headerControlForPage.ActualHeight - footerControlForPage.ActualHeight);

			// scale
			TransformGroup transform = new TransformGroup();
			double scaleX = (printSize.Width - 4) / drawRect.Width;
			double scaleY = (printSize.Height - 4) / drawRect.Height;

			double scale = Math.Min(1, Math.Min(scaleX, scaleY));
			transform.Children.Add(new ScaleTransform(scale, scale, 0, 0));
			mapVisual.RenderTransform = transform;

			ScrollViewer pageViewer = new ScrollViewer() { Content = mapVisual, Height = printSize.Height, Width = printSize.Width, VerticalScrollBarVisibility = ScrollBarVisibility.Hidden, HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden };
			pageViewer.Arrange(new Rect(printSize));
			pageViewer.UpdateLayout();
			pageViewer.ScrollBy(new Vector(drawRect.TopLeft.X * scale - (printSize.Width - drawRect.Width * scale) / 2, drawRect.TopLeft.Y * scale - (printSize.Height - drawRect.Height * scale) / 2));
			Canvas.SetLeft(pageViewer, _margin.Left);
			// Placed inside the margin, directly below the header.
			Canvas.SetTop(pageViewer, _margin.Top + headerControlForPage.ActualHeight);
			printPage.Children.Add(pageViewer);

			printPage.Arrange(new Rect(_pageSize));
			printPage.UpdateLayout();

			PrintDirectly(printPage, mapVisual.Map.Document.Title);
			// Write() API supports Print Ticket.  
			collator.Write(printPage, PrintQueue.UserPrintTicket);
		}
	}

	/// <summary>
	/// Finds how many rows (numberOfPages) and columns of sheets a map needs, and the resulting
	/// sizes. Document-based header and footer heights (marginWidth) are added once to the map
	/// height; page-based ones (documentBasedWidth) are taken off every sheet. If the rows exceed
	/// PagesTall, the columns shrink by the same ratio, rounded up, and the same applies for
	/// PagesWide. Example: bounds 1200x2000, printable 500x700, page-based header 30 and footer 20
	/// give rows ceil(2000/650)=4 and columns ceil(1200/500)=3; with PagesTall 2, that becomes rows
	/// 2 and columns ceil(3*0.5)=2.
	/// </summary>
	private void CalculatePageCount(MapVisual mapVisual, out int numberOfPages, out int numberOfPagesPerSheetWidth, out Size originalPageSize, out Size bestPageSize, out Rect drawRect)
	{
		//calculate image height limits
		int heightNumberOfPages = 1, widthNumberOfPages = 1;
		drawRect = mapVisual.GetContentBounds();

		// Header and footer are built as page 1 of 1, at least as wide as the printable page, only
		// to read their heights.
		var headerControl = CreateHeaderOrFooter(true, Math.Max(drawRect.Width, _printablePageSize.Width), 1, 1);
		double headerHeight = headerControl.ActualHeight;
		var footerControl = CreateHeaderOrFooter(false, Math.Max(drawRect.Width, _printablePageSize.Width), 1, 1);
		double footerHeight = footerControl.ActualHeight;

		double marginWidth = ((!_printSetting.HeaderSettings.IsDocumentBased) ? 0 : headerHeight) + ((!_printSetting.FooterSettings.IsDocumentBased) ? 0 : footerHeight);
		double documentBasedWidth = ((!_printSetting.HeaderSettings.IsDocumentBased) ? headerHeight : 0) + ((!_printSetting.FooterSettings.IsDocumentBased) ? footerHeight : 0);
		
		heightNumberOfPages = (int)Math.Ceiling((drawRect.Height + marginWidth) / (_printablePageSize.Height - documentBasedWidth));
		widthNumberOfPages = (int)Math.Ceiling(drawRect.Width / _printablePageSize.Width);

		if (PagesTall < heightNumberOfPages)
		{
			var scale = PagesTall / (double)heightNumberOfPages;
			heightNumberOfPages = PagesTall;
			widthNumberOfPages = (int)Math.Ceiling(widthNumberOfPages * scale);
		}

		if (PagesWide < widthNumberOfPages)
		{
			var scale = PagesWide / (double)widthNumberOfPages;
			widthNumberOfPages = PagesWide;
			heightNumberOfPages = (int)Math.Ceiling(heightNumberOfPages * scale);
		}

		numberOfPages = heightNumberOfPages;
		numberOfPagesPerSheetWidth = widthNumberOfPages;

		// originalPageSize is the whole grid canvas with page-based header and footer space
		// removed per row, and bestPageSize also removes document-based space. drawRect is reused
		// for one sheet's slice at the margins. Continuing the example: grid 1000x1300, content
		// 1000x1300, slice 500x650.
		originalPageSize = new Size(_printablePageSize.Width * widthNumberOfPages, _printablePageSize.Height * heightNumberOfPages - documentBasedWidth * heightNumberOfPages);
		bestPageSize = new Size(originalPageSize.Width, originalPageSize.Height - marginWidth);
		drawRect = new Rect(_margin.Left, _margin.Top, _printablePageSize.Width, _printablePageSize.Height - documentBasedWidth);
	}

	/// <summary>
	/// Builds a non-interactive visual for the map and lays it out at page size, so
	/// GetContentBounds is valid before pages are counted.
	/// </summary>
	private MapVisual CreateMapVisual(Map map)
	{
		var imageVisual = new MapVisual(map, false, true);
		imageVisual.EnableUserInteraction = false;
		imageVisual.HorizontalAlignment = HorizontalAlignment.Left;
		imageVisual.VerticalAlignment = VerticalAlignment.Top;

		if (!PrintBackground)
		{
			imageVisual.ViewModel.RenderBackground = false;
			// When the background is not printed, topics are invalidated and redrawn through the
			// whole tree so the change takes effect before layout.
			imageVisual.ViewModel.Root.InvalidateTopicAlsoInChildren();
			imageVisual.ViewModel.Root.UpdateVisualAlsoInChildren();
		}

		imageVisual.Measure(_pageSize);

		// arrange visual
		imageVisual.Arrange(new Rect(_pageSize));
		imageVisual.UpdateLayout();
		return imageVisual;
	}

	private static void StoreAndClearSelection(TopicNode rootTopic, out TopicNode[] originalSelection, out TopicNode[] originalEdgeSelection)
	{
		// ToArray captures the selected items before they are deselected, so changing IsSelected
		// does not affect the query being enumerated.
		originalSelection = rootTopic.Map.AllVisibleTopicNodes.Where(t => t.IsSelected).ToArray();
		foreach (var item in originalSelection)
			item.IsSelected = false;
		originalEdgeSelection = rootTopic.Map.LinkLines.Where(t => t.IsSelected).ToArray();
		foreach (var item in originalEdgeSelection)
			item.IsSelected = false;
	}

	/// <summary>
	/// Moves rect to the origin, shrinks it to fit pageSize without enlarging it, then centers it:
	/// a rect of 800x400 on a 400x400 page gives scale 0.5 and offsets (0, 100).
	/// </summary>
	private static TransformGroup GetTransformForPage(Size pageSize, Rect rect)
	{
		TransformGroup group = new TransformGroup();
		group.Children.Add(new TranslateTransform(-rect.X, -rect.Y));

		double scaleSizeX = pageSize.Width / rect.Width;
		double scaleSizeY = pageSize.Height / rect.Height;

		double scale = Math.Min(1, Math.Min(scaleSizeX, scaleSizeY));

		group.Children.Add(new ScaleTransform(scale, scale, 0, 0));
		double offsetY = (pageSize.Height - rect.Height * scale) / 2;
		double offsetX = (pageSize.Width - rect.Width * scale) / 2;
		group.Children.Add(new TranslateTransform(offsetX, offsetY));
		return group;
	}
}
