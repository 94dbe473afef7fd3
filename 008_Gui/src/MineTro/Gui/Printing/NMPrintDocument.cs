/*
 * Prints a sequence of print elements as one job, and each element contributes as many pages as
 * its own enumerator yields. Elements are added with AddElement. OnBeginPrint resets a two-level
 * cursor. Each OnPrintPage prints the current element's background and page, adds a watermark when
 * required, and then advances the cursor to set HasMorePages. Before each page,
 * OnQueryPageSettings lets the current element apply its orientation and margins. Static helpers
 * derive the printer's hard margins, test or crop element margins against them, and HashHardMargin
 * shades a page's unprintable border.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MineTro.GUI.Printing
{
    public class NMPrintDocument : PrintDocument
    {
        List<IPrintElement> documents = new List<IPrintElement>();
        /// <summary>
        /// Cursor state: currentDocIndex points into documents, and currentDocument is that
        /// element, or null before the first MoveNext.
        /// </summary>
        int currentDocIndex = 0;
        IPrintElement currentDocument = null;

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Elements added through AddElement are disposed together with this document.
                foreach (IPrintElement doc in documents)
                {
                    doc.Dispose();
                }
            }
        }

        PageSettings page;
        public PageSettings PageSettings
        {
            get { return page; }
            set
            {
                // Setting page settings also adopts their printer settings, so both refer to the
                // same printer.
                page = value;
                if (page != null)
                {
                    PrinterSettings = page.PrinterSettings;
                }
            }
        }

        /// <summary>
        /// Returns the settings used by the hard-margin checks: explicit PageSettings first, then
        /// the PrinterSettings defaults. With neither, a fresh PrinterSettings is walked through
        /// the installed printers until one reports itself as the default. If none does, the loop
        /// leaves it on the last printer listed.
        /// </summary>
        public PageSettings UsedPageSettings
        {
            get
            {
                if (PageSettings == null)
                {
                    if (PrinterSettings == null)
                    {
                        PrinterSettings ps = new PrinterSettings();
                        foreach (string device in PrinterSettings.InstalledPrinters)
                        {
                            ps.PrinterName = device;
                            if (ps.IsDefaultPrinter)
                            {
                                break;
                            }
                        }
                        return ps.DefaultPageSettings;
                    }
                    else
                    {
                        return PrinterSettings.DefaultPageSettings;
                    }
                }
                else
                {
                    return PageSettings;
                }
            }
        }
        public bool IsPrintingOutsideHardMargin
        {
            get
            {
                foreach (IPrintElement doc in documents)
                {
                    if (doc.IsPrintingOutsideHardMargin(UsedPageSettings))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public void CropMarginByHardMargin()
        {
            foreach (IPrintElement doc in documents)
            {
                doc.CropMarginByHardMargin(UsedPageSettings);
            }
        }

        public static Margins GetHardMargin(PageSettings ps, bool landscape)
        {
            // Paper size and printable area are in hundredths of an inch. In landscape, both are
            // swapped so that left/right and top/bottom refer to the rotated page.
            PaperSize ps0 = ps.PaperSize;
            Size paper = new Size(ps0.Width, ps0.Height);
            Rectangle printable = Rectangle.Round(ps.PrintableArea);

            if (landscape)
            {
                int t;
                t = paper.Width; paper.Width = paper.Height; paper.Height = t;
                t = printable.X; printable.X = printable.Y; printable.Y = t;
                t = printable.Width; printable.Width = printable.Height; printable.Height = t;
            }

            // Each margin is the gap between the paper edge and the printable area, raised to the
            // hard margin of its axis. For example, paper width 850 with printable X 25 and width
            // 800 gives left 25 and right 25, and a horizontal hard margin of 30 lifts both to 30.
            // The Margins constructor takes left, right, top, bottom in that order.
            int l = printable.Left;
            int r = paper.Width - printable.Right;
            int t0 = printable.Top;
            int b = paper.Height - printable.Bottom;

            int hardMarginHorz = (int)(landscape ? ps.HardMarginY : ps.HardMarginX);
            int hardMarginVert = (int)(landscape ? ps.HardMarginX : ps.HardMarginY);
            if (l < hardMarginHorz) l = hardMarginHorz;
            if (r < hardMarginHorz) r = hardMarginHorz;
            if (t0 < hardMarginVert) t0 = hardMarginVert;
            if (b < hardMarginVert) b = hardMarginVert;
            return new Margins(l, r, t0, b);
        }

        public static bool IsOutsideHardMargin(PageSettings page, bool landscape, Margins margin)
        {
            // True when any side of the requested margins is smaller than its hard margin, meaning
            // some content would fall where the printer cannot print.
            Margins hardMargin = GetHardMargin(page, landscape);
            return
                margin.Left < hardMargin.Left || margin.Top < hardMargin.Top ||
                margin.Right < hardMargin.Right || margin.Bottom < hardMargin.Bottom;
        }
        public static Margins CropToHardMargin(PageSettings page, bool landscape, Margins margin)
        {
            // Builds a new Margins that takes the larger of the requested and hard margin on each
            // side; the passed instance is only read.
            Margins hardMargin = GetHardMargin(page, landscape);

            Margins newMargin = new Margins();
            newMargin.Left = (margin.Left < hardMargin.Left) ? hardMargin.Left : margin.Left;
            newMargin.Top = (margin.Top < hardMargin.Top) ? hardMargin.Top : margin.Top;
            newMargin.Right = (margin.Right < hardMargin.Right) ? hardMargin.Right : margin.Right;
            newMargin.Bottom = (margin.Bottom < hardMargin.Bottom) ? hardMargin.Bottom : margin.Bottom;
            return newMargin;
        }

        public void AddElement(IPrintElement doc)
        {
            documents.Add(doc);
        }

        /// <summary>
        /// -1 and null make the next MoveNext start at the first element.
        /// </summary>
        public void Reset()
        {
            currentDocIndex = -1;
            currentDocument = null;
        }
        public bool MoveNext()
        {
            // Keeps moving to the next element and resetting it until one reports another page.
            // After Reset, the first pass takes element 0 and asks it for its first page. Returns
            // false once the list is exhausted, including when the list is empty.
            while (
                currentDocument == null ||
                currentDocIndex >= documents.Count ||
                currentDocument.MoveMext() == false)
            {
                currentDocIndex++;
                if (currentDocIndex >= documents.Count)
                {
                    return false;
                }
                currentDocument = documents[currentDocIndex];
                currentDocument.Reset();
            }
            return true;
        }

        public IPrintElement CurrentElement
        {
            get { return currentDocument; }
        }

        /// <summary>
        /// Primes the cursor so that OnPrintPage starts on a valid element. With no elements, or no
        /// pages, the job is cancelled.
        /// </summary>
        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            Reset();
            if (MoveNext()==false)
            {
                e.Cancel = true;
            }
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);

            GraphicsContainer con;
            // Background and page each run in their own graphics container, so the clip and
            // transforms an element sets are undone before the next step. The watermark is
            // therefore drawn in plain page coordinates.
            con = e.Graphics.BeginContainer();
            try
            {
                CurrentElement.PrintPageBackground(e);
            }
            finally
            {
                e.Graphics.EndContainer(con);
            }

            con = e.Graphics.BeginContainer();
            try
            {
                CurrentElement.PrintPage(e);
            }
            finally
            {
                e.Graphics.EndContainer(con);
            }

            // The watermark is skipped when the application is licensed or when the current
            // element is an SWPrintElement.
            bool license = NMRuntime.AppLicensed;
            if (CurrentElement is SWPrintElement)
            {
                license = true;
            }
            if (license == false)
            {
                Watermark.Draw(e.Graphics, e.MarginBounds);
            }

            // Advancing here leaves CurrentElement on the next page's element, which
            // OnQueryPageSettings uses before that page prints.
            e.HasMorePages = MoveNext();
        }

        protected override void OnEndPrint(PrintEventArgs e)
        {
            base.OnEndPrint(e);
        }

        protected override void OnQueryPageSettings(QueryPageSettingsEventArgs e)
        {
            base.OnQueryPageSettings(e);
            // Stored PageSettings replace the per-page settings when they are set, and the current
            // element then overwrites the orientation and margins.
            if (this.PageSettings != null)
            {
                e.PageSettings = this.PageSettings;
            }
            CurrentElement.ApplyPageSettings(e.PageSettings);
        }

        public void HashHardMargin(PrintPageEventArgs e)
        {
            // The rectangle is the printable area inside the hard margins, using the page's own
            // orientation.
            Rectangle page = e.PageBounds;
            Margins margin = GetHardMargin(e.PageSettings, e.PageSettings.Landscape);

            Rectangle rect = new Rectangle(
                margin.Left,
                margin.Top,
                page.Width - margin.Right - margin.Left,
                page.Height - margin.Bottom - margin.Top
                );
            // A zero-width pen draws one device pixel wide regardless of the transform.
            using (Pen p = new Pen(Color.Black, 0))
            {
                e.Graphics.DrawRectangle(p, rect.X, rect.Y, rect.Width, rect.Height);
            }
            using (Region reg = new Region(page))
            {
                reg.Exclude(rect);
                e.Graphics.Clip = reg;

                using (Brush b = new SolidBrush(Color.FromArgb(128 + 64, Color.DarkGray)))
                {
                    e.Graphics.FillRectangle(b, page);
                }
                using (Pen p = new Pen(Color.Black, 0))
                {
                    for (float i = -page.Height; i < page.Width; i += 10)
                    {
                        e.Graphics.DrawLine(p, i, 0, i + page.Height, page.Height);
                    }
                }
                using (Pen p = new Pen(Color.White, 0))
                {
                    for (float i = 0; i < page.Width + page.Height; i += 10)
                    {
                        e.Graphics.DrawLine(p, i, 0, i - page.Height, page.Height);
                    }
                }
            }
        }
    }
}
