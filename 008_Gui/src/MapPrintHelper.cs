/*
 * Prints a set of maps as XPS pages, with a header and footer on each page. DoPrint lays each map
 * out as a TopicCanvas at the printable width minus side margins. A first SplitIntoLines pass only
 * totals the page count so footers can show it. A second pass splits each canvas again, and
 * PrintMap shows one LayoutLine per page through a clipped ScrollViewer, between freshly built
 * header and footer elements. The page sizes come from the base class, which must compute them
 * before DoPrint runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps.Serialization;
using System.Windows.Xps;
using MineTro.Data;
using MineTro.Gui.Printing;

internal class MapPrintHelper : PrintHelperBase
{
	// Fields
	private Map[] _maps;
	private FlowDirection _flowDirection;
	private bool _printBackground;
	private bool _hideTopicText;
	private bool _isLandscape;
	/// <summary>
	/// Inner margins around the map content: 15 on the left and right, 5 on the top and bottom.
	/// Left and top position the content, and left plus right shrink its width.
	/// </summary>
	private Thickness _contentMargin = new Thickness(15, 5, 15, 5);

	// Methods
	public MapPrintHelper(PrintSettings printSetting, IFontSetProvider fontProvider, Map[] maps, bool printBackground, bool hideTopicText, FlowDirection flowDirection)
		: base(printSetting, fontProvider)
	{
		this._maps = maps;
		this._printBackground = printBackground;
		this._hideTopicText = hideTopicText;
		this._flowDirection = flowDirection;
	}

	protected override Size GetPageSize()
	{
		// Uses the queue's selected paper size; in landscape the sides swap, so 816 x 1056 becomes
		// 1056 x 816.
		Size size = new Size(this.PrintQueue.UserPrintTicket.PageMediaSize.Width.Value, this.PrintQueue.UserPrintTicket.PageMediaSize.Height.Value);
		if (this.IsLandscape)
		{
			size = new Size(size.Height, size.Width);
		}
		return size;
	}

	protected override void DoPrint(XpsDocumentWriter writer)
	{
		// Built with page 0 of 0 only to measure heights; PrintMap builds the real per-page
		// copies.
		FrameworkElement headerVisual = base.CreateHeaderOrFooter(true, this._printablePageSize.Width, 0, 0);
		FrameworkElement footerVisual = base.CreateHeaderOrFooter(false, this._printablePageSize.Width, 0, 0);
		double headerHeight = headerVisual.ActualHeight;
		double footerHeight = footerVisual.ActualHeight;
		// Height left for map content on each page, e.g. a printable height of 1000 with an 80
		// header and a 40 footer leaves 880.
		double availHeightPerPage = (this._printablePageSize.Height - headerHeight) - footerHeight;
		VisualsToXpsDocument visualsToXpsDocument = (VisualsToXpsDocument) writer.CreateVisualsCollator();
		visualsToXpsDocument.BeginBatchWrite();
		int pageCount = 0;
		List<TopicCanvas> mapViewList = new List<TopicCanvas>();
		foreach (Map map in this._maps)
		{
			TopicCanvas item = new TopicCanvas(map, this._printablePageSize.Width - this._contentMargin.Left - this._contentMargin.Right, this._flowDirection) {
				ShowNotes = this._hideTopicText,
				ShowStripes = this._printBackground
			};
			// Measuring with unbounded space lets the canvas take its full natural height, so it
			// can be cut into page-sized strips.
			item.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			item.Arrange(new Rect(item.DesiredSize));
			item.UpdateLayout();
			mapViewList.Add(item);
			// This first pass only counts pages, so every footer can show the total.
			List<LayoutLine> pages = item.SplitIntoLines(availHeightPerPage, 0);
			pageCount += pages.Count;
		}
		// Page numbers run across all maps: if the first map takes 3 pages, the second starts at
		// 4.
		int pageNumber = 1;
		foreach (TopicCanvas viewer2 in mapViewList)
		{
			List<LayoutLine> pagesInfo = viewer2.SplitIntoLines(availHeightPerPage, pageNumber);
			// The document title of the first map labels every printed visual; the return value
			// advances the running page number.
			pageNumber += this.PrintMap(visualsToXpsDocument, viewer2, pagesInfo, pageNumber, pageCount, headerHeight, footerHeight, this._maps[0].Document.Title);
		}
		visualsToXpsDocument.EndBatchWrite();
	}

	private int PrintMap(VisualsToXpsDocument writer, TopicCanvas viewer, List<LayoutLine> pagesInfo, int startPageNumber, int pageCount, double headerHeight, double footerHeight, String name)
	{
		// One canvas is reused for every page of this map; only the header and footer children
		// change from page to page.
		Canvas canvas = new Canvas();
		ScrollViewer scroller = new ScrollViewer();
		scroller.Content = viewer;
		scroller.Height = this._printablePageSize.Height;
		scroller.Width = this._printablePageSize.Width;
		scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
		scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
		scroller.ClipToBounds = true;
		Border scrollerBorder = new Border {
			Child = scroller,
			ClipToBounds = true
		};
		canvas.Children.Add(scrollerBorder);
		Canvas.SetLeft(scrollerBorder, this._contentMargin.Left);
		Canvas.SetTop(scrollerBorder, this._contentMargin.Top + headerHeight);
		canvas.Arrange(new Rect(this._printablePageSize));
		canvas.UpdateLayout();
		foreach (LayoutLine info in pagesInfo)
		{
			FrameworkElement headerOrFooter = base.CreateHeaderOrFooter(true, this._printablePageSize.Width, info.StartIndex, pageCount);
			canvas.Children.Add(headerOrFooter);
			FrameworkElement item = base.CreateHeaderOrFooter(false, this._printablePageSize.Width, info.StartIndex, pageCount);
			// Pins the footer to the bottom of the printable area using its measured height.
			Canvas.SetTop(item, this._printablePageSize.Height - item.ActualHeight);
			canvas.Children.Add(item);
			// Scrolling to the line's start and shrinking the viewport to the line's height shows
			// exactly that slice; ClipToBounds on the scroller and the border hides the rest.
			scroller.ScrollToVerticalOffset(info.Start);
			scroller.Height = info.Height;
			canvas.Arrange(new Rect(this._printablePageSize));
			canvas.UpdateLayout();
			base.PrintDirectly(canvas, name);
			writer.Write(canvas);
			// Removing this page's header and footer keeps them from stacking under the next
			// page's.
			canvas.Children.Remove(headerOrFooter);
			canvas.Children.Remove(item);
		}
		return pagesInfo.Count;
	}

	// Properties
	public bool IsLandscape
	{
		get
		{
			return this._isLandscape;
		}
		set
		{
			this._isLandscape = value;
		}
	}
}
