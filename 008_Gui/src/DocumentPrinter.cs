/*
 * Renders presentation slides into an XPS document, either one slide per page when layoutMode is 0
 * or a grid of several slides per page for any other layoutMode. DoPrint controls the whole run.
 * It sets the HideTopicText context value on every map and switches the thread culture to
 * invariant. Then it builds each page as a canvas holding slide snapshots, a header and a footer,
 * hands the canvas to PrintDirectly and writes it to the collator. Progress events run from a
 * start event through per-slide updates to a finished event. The finally block restores the
 * culture and clears the context data.
 */
using System;
using System.Linq;
using System.Windows.Xps;
using System.Windows;
using System.Windows.Media;
using MineTro;
using MineTro.Data;
using MineTro.Utils;
using System.Windows.Controls;
using System.Threading;
using System.Globalization;
using MineTro.Gui.Controls;
using MineTro.Gui.Printing;

class DocumentPrinter : PrintHelperBase, IProgressProvider
{
    /// <summary>
    /// Space kept around the header, footer and slide area: 20 on the left and right, 10 on the top
    /// and bottom.
    /// </summary>
    private static readonly Thickness HEADER_FOOTER_MARGIN = new Thickness(20, 10, 20, 10);

    /// <summary>
    /// A value of 0 prints one slide per page. A value of 1 also makes GetPageSize switch to
    /// portrait, and any non-zero value takes the grid path in DoPrint.
    /// </summary>
    public Int32 layoutMode;
    /// <summary>
    /// Used only on the grid path, both to slice the slide list and to size the grid; for example,
    /// 7 slides at 3 per page gives 3 pages.
    /// </summary>
    public Int32 slidesPerPage;
    /// <summary>
    /// On the single-slide path this adds a 4-unit black border and insets the slide by 4; on the
    /// grid path it passes a thickness of 2 instead of 0 to DrawPages.
    /// </summary>
    public Boolean DrawBorder;
    /// <summary>
    /// Only passed through to PageGridLayout, which decides how notes affect the cell layout.
    /// </summary>
    public Boolean ShowNotes;

    private Document _document;
    private PresentationSlide[] _slidesToPrint;

    public DocumentPrinter(PrintSettings printSettings, IFontSetProvider fontSetProvider, Document document, PresentationSlide[] slidesToPrint)
        : base(printSettings, fontSetProvider)
    {
        this._document = document;
        this._slidesToPrint = slidesToPrint;
    }

    #region Private helper methods

    protected override Size GetPageSize()
    {
        // Landscape is set first so the media size is read from that ticket. Layout 1 then
        // switches to portrait and swaps the two dimensions, so 800x600 becomes 600x800.
        PrintQueue.UserPrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
        // Size the trial page to match the size of the print area.
        Size printPageSize = new Size(PrintQueue.UserPrintTicket.PageMediaSize.Width.Value,
            PrintQueue.UserPrintTicket.PageMediaSize.Height.Value);
        if (layoutMode == 1)
        {
            PrintQueue.UserPrintTicket.PageOrientation = System.Printing.PageOrientation.Portrait;
            printPageSize = new Size(printPageSize.Height, printPageSize.Width);
        }
        return printPageSize;
    }


    /// <summary>
    /// The document's welcome-screen slide is drawn with the intro snapshot and arranged to the
    /// requested size. Every other slide goes through SnapshotRender with RemoveTopicsNotInSlides
    /// turned off.
    /// </summary>
    private static UIElement CreateDocumentSlideElement(Document document, Size elementSize, PresentationSlide slide)
    {
        if (slide == document.WelcomeScreenSlide)
        {
            var result = MineTro.Gui.Presentation.PresentationSlide.CreateIntroSnapshot(document, elementSize.Width, elementSize.Height, true);
            result.Arrange(new Rect(elementSize));
            return result;
        }

        var snapshotView = new MineTro.Gui.Presentation.SnapshotRender(document, slide, elementSize, 0, 0, 0);
        snapshotView.RemoveTopicsNotInSlides = false;
        return snapshotView.CreateSnapshotView();
    }

    /// <summary>
    /// Builds one grid page. previewPageIndex is the overall index of the page's first slide and is
    /// used only for progress. For example, with 4 slides per page, page 2 has previewPageIndex 4
    /// and reports progress 5 to 8 of slideCount. progressIndex and progressCount are the page
    /// number and page total shown in the header and footer.
    /// </summary>
    private UIElement CreateManySlideElement(Document document, PresentationSlide[] slides, Int32 previewPageIndex, Int32 slideCount, Int32 progressIndex, Int32 progressCount)
    {
        var headerWidth = _printablePageSize.Width - HEADER_FOOTER_MARGIN.Left - HEADER_FOOTER_MARGIN.Right;
        var width = headerWidth;


        var headerElement = CreateHeaderOrFooter(true, width, progressIndex, progressCount);
        var footerElement = CreateHeaderOrFooter(false, width, progressIndex, progressCount);


        // The header and footer heights are read here so the grid can fit its cells between them.
        var sizeHelper = new PageGridLayout(slidesPerPage, _printablePageSize, HEADER_FOOTER_MARGIN, headerElement.ActualHeight, footerElement.ActualHeight, ShowNotes);

        var container = new OutsideRenderingCanvas();

        // CellOrigins is indexed by slide position, so slides must not outnumber the grid cells;
        // DoPrint limits each slice to slidesPerPage.
        for (int i = 0; i < slides.Length; i++)
        {
            if (IsCanceled)
            {
                // On cancel, the partly filled canvas is returned without a header or footer;
                // DoPrint checks IsCanceled again and does not write it.
                return container;
            }
            var slide = slides[i];

            var slideElement = CreateDocumentSlideElement(document, sizeHelper.CellSize, slide);
            Canvas.SetLeft(slideElement, sizeHelper.CellOrigins[i].X);
            Canvas.SetTop(slideElement, sizeHelper.CellOrigins[i].Y);
            container.Children.Add(slideElement);
            // Notify progress changed
            ProgressChanged.RaiseEvent(this, new ProgressEventArg { ProgressMax = slideCount, ProgressValue = previewPageIndex + i + 1 });
        }

        container.Children.Add(headerElement);
        // The header sits at the grid's content top and the footer at its content bottom, both
        // inset by the 20-unit left margin.
        Canvas.SetTop(headerElement, sizeHelper.ContentTop);
        Canvas.SetLeft(headerElement, HEADER_FOOTER_MARGIN.Left);

        container.Children.Add(footerElement);
        Canvas.SetTop(footerElement, sizeHelper.ContentBottom);
        Canvas.SetLeft(footerElement, HEADER_FOOTER_MARGIN.Left);

        // Cell borders and lines are drawn when the canvas renders, not as child elements.
        container.OnRendering += delegate(object sender, GenericEventArgs<System.Windows.Media.DrawingContext> e)
        {
            sizeHelper.DrawPages(e.Value, slides.Length, DrawBorder ? 2d : 0, 6);
        };

        // Arrange and UpdateLayout position all children at the printable page size before the
        // page is written.
        container.Arrange(new Rect(_printablePageSize));
        container.UpdateLayout();

        CheckMemory();
        return container;
    }



    #endregion Private helper methods

    #region IProgressProvider Members

    public event EventHandler<ProgressEventArg> ProgressChanged;

    #endregion

    protected override void DoPrint(XpsDocumentWriter writer)
    {
        // An empty selection returns before any progress event, so listeners get neither a start
        // nor a finished event.
        if (_slidesToPrint.IsEmpty())
        {
            return;
        }
        foreach (var map in _document.Maps)
        {
            // These per-map values stay in place for the whole print run and are removed by
            // ClearData in the finally block.
            ContextRelatedProperty.SetValue(map, "HideTopicText", HideTopicText);
        }
        // The current culture is saved so the finally block can restore it even if rendering
        // throws.
        CultureInfo CurrentCulture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

        try
        {
            ProgressChanged.RaiseEvent(this, new ProgressEventArg { IsFinished = false, ProgressMax = _slidesToPrint.Length, ProgressValue = 0 });
            // BeginBatchWrite and EndBatchWrite bracket every page write; if an exception is
            // thrown, EndBatchWrite is not reached.
            VisualsToXpsDocument visualSteam = (VisualsToXpsDocument)writer.CreateVisualsCollator();
            visualSteam.BeginBatchWrite();
            if (layoutMode == 0)
            {
                var margin = DrawBorder ? 4 : 0;
                var pageSize = _printablePageSize;
                var headerFooterMargin = HEADER_FOOTER_MARGIN;
                // The inner slide area excludes the border on both sides and the header/footer
                // margins. For example, a 1000x700 page with a border gives 1000-8-40 = 952 wide
                // and 700-8-20 = 672 high.
                pageSize = new Size
                    (
                    pageSize.Width - margin * 2 - headerFooterMargin.Left - headerFooterMargin.Right,
                    pageSize.Height - margin * 2 - headerFooterMargin.Top - headerFooterMargin.Bottom
                    );
                var pageIndex = 1;
                foreach (var slide in _slidesToPrint)
                {
                    if (IsCanceled)
                    {
                        break;
                    }
                    // Pages are numbered from 1, out of the total number of selected slides, since
                    // each slide fills one page.
                    var headerElement = CreateHeaderOrFooter(true, pageSize.Width, pageIndex, _slidesToPrint.Count());
                    var footerElement = CreateHeaderOrFooter(false, pageSize.Width, pageIndex, _slidesToPrint.Count());
                    var slidePageSize = new Size(pageSize.Width, pageSize.Height - headerElement.ActualHeight - footerElement.ActualHeight);
                    var containerCanvas = new Canvas();

                    var slideElement = CreateDocumentSlideElement(_document, slidePageSize, slide);

                    // The border spans the width between the side margins and the height between
                    // the header and the footer. Its thickness equals margin, so the slide placed
                    // at margin sits just inside it.
                    if (DrawBorder)
                    {
                        var border = new Border();
                        border.Background = null;
                        border.BorderThickness = new Thickness(margin);
                        border.BorderBrush = Brushes.Black;
                        border.Width = _printablePageSize.Width - headerFooterMargin.Left - headerFooterMargin.Right;
                        border.Height = _printablePageSize.Height - headerFooterMargin.Top - headerFooterMargin.Bottom - headerElement.ActualHeight - footerElement.ActualHeight;
                        containerCanvas.Children.Add(border);
                        Canvas.SetLeft(border, headerFooterMargin.Left);
                        Canvas.SetTop(border, headerFooterMargin.Top + headerElement.ActualHeight);
                    }

                    Canvas.SetLeft(slideElement, margin + headerFooterMargin.Left);
                    Canvas.SetTop(slideElement, margin + headerFooterMargin.Top + headerElement.ActualHeight);
                    containerCanvas.Children.Add(slideElement);

                    containerCanvas.Children.Add(headerElement);
                    Canvas.SetTop(headerElement, headerFooterMargin.Top);
                    Canvas.SetLeft(headerElement, headerFooterMargin.Left);

                    containerCanvas.Children.Add(footerElement);
                    // The footer is placed directly under the bordered slide area: top margin plus
                    // header height plus slide height plus twice the border.
                    Canvas.SetTop(footerElement, headerFooterMargin.Top + headerElement.ActualHeight + slidePageSize.Height + (margin * 2));
                    Canvas.SetLeft(footerElement, headerFooterMargin.Left);
                    containerCanvas.Arrange(new Rect(_printablePageSize));
                    containerCanvas.UpdateLayout();
                    PrintDirectly(containerCanvas, _document.Title);
                    visualSteam.Write(containerCanvas);
                    // The progress value is the 1-based position that IndexOf returns for this
                    // slide.
                    ProgressChanged.RaiseEvent(this, new ProgressEventArg { ProgressMax = _slidesToPrint.Length, ProgressValue = _slidesToPrint.IndexOf(slide) + 1 });
                    CheckMemory();
                    pageIndex++;
                }
            }
            else
            {
                // The page count is rounded up so a partial last page is included; for example, 10
                // slides at 4 per page gives 3 pages.
                var pageCount = (Int32)Math.Ceiling((Double)(_slidesToPrint.Length) / (Double)slidesPerPage);
                for (var index = 0; index < pageCount; index++)
                {
                    if (IsCanceled)
                    {
                        break;
                    }
                    // Skip and Take give each page its own slice, and the last slice may hold
                    // fewer slides.
                    var pageContent = CreateManySlideElement(_document, _slidesToPrint.Skip(index * slidesPerPage).Take(slidesPerPage).ToArray(), index * slidesPerPage, _slidesToPrint.Length, index + 1, pageCount);
                    // A cancel during page building yields an incomplete page, so it is checked
                    // again before printing.
                    if (IsCanceled)
                    {
                        break;
                    }
                    PrintDirectly(pageContent, _document.Title);
                    visualSteam.Write(pageContent);
                }
            }
            visualSteam.EndBatchWrite();
        }
        finally
        {
            ContextRelatedProperty.ClearData();
            Thread.CurrentThread.CurrentCulture = CurrentCulture;
           
            // Raised whenever printing got past the empty check, including after a cancel or an
            // exception, so listeners can always close their progress display.
            ProgressChanged.RaiseEvent(this, new ProgressEventArg { IsFinished = true, ProgressMax = _slidesToPrint.Length, ProgressValue = _slidesToPrint.Length });

        }
    }
}
