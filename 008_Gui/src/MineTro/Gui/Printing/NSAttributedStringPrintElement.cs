/*
 * Prints the map as flowing text across as many pages as needed. Map and Option must be set before
 * printing. On the first page, InitLayout builds a text document from the map with the chosen
 * include flags and lays it out at the margin width. Each PrintPage then paints the slice that
 * starts at hStart and moves hStart on. Reset clears the layout so the next print job rebuilds it.
 */
using System;
using PowerGui.Text;
using Document = PowerGui.Text.Document;
using System.Drawing;
using System.Drawing.Printing;
using MineTro.Data;

namespace MineTro.GUI.Printing
{
	using TX_INCL = MineTro.Data.TX_INCL;

	/// <summary>
	/// A print element that wrap one document object
	/// </summary>
	public class NSAttributedStringPrintElement : IPrintElement
	{
		#region IDisposable Members

		public void Dispose()
		{
			// Drops the document and disposes the layout. Reset does the same and also rewinds
			// hStart.
			this.document = null;
			if (this.docUI != null)
			{
				this.docUI.Dispose();
			}
			this.docUI = null;
		}

		#endregion

		#region TextOption

		public class TextOption
		{
			public bool IncludeBranchLongText;
			public bool IncludeAttachedText;
			public bool IncludeScreenWriter;
			public bool IncludeHiddenBranch;
			public Margins Margins;
			public bool Landscape;
		}
		#endregion

		public NMMap Map;
		public TextOption Option;

		public void Reset()
		{
			if (this.docUI != null)
			{
				this.docUI.Dispose();
			}
			this.docUI = null;
			this.document = null;
			hStart = 0;
		}

		Document document;
		DocumentUI docUI;
		float hStart = 0;
		float hHeight;

		/// <summary>
		/// True before any layout exists and while part of the document is still unprinted.
		/// </summary>
		public bool MoveMext()
		{
			if (document == null)
			{
				return true;
			}
			return hStart < hHeight;
		}

		private void InitLayout(PrintPageEventArgs e)
		{
			// The layout is built only once per print job; Reset must be called to rebuild it for
			// new options or a new map.
			if (this.document != null)
			{
				return;
			}

			// Branch text is always included; each enabled option adds one more flag.
			TX_INCL incl = TX_INCL.BR_TEXT;

			if (Option.IncludeBranchLongText)
			{
				incl |= TX_INCL.LONG_TEXT;
			}
			if (Option.IncludeAttachedText)
			{
				incl |= TX_INCL.ATTACHED_GR_TEXT;
			}
			if (Option.IncludeScreenWriter)
			{
				incl |= TX_INCL.SW_SCRIPT;
			}
			if (Option.IncludeHiddenBranch)
			{
				incl |= TX_INCL.HIDDEN;
			}
            this.document = Map.ToTextDocument(new TextExportOption(incl));
			// The layout is measured with the printer's Graphics and wrapped at the margin width,
			// so line breaks match the printable area.
			this.docUI = new DocumentUI(DocumentUI.GetSource(e.Graphics));
			this.docUI.Document = this.document;
			this.docUI.LineWidth = (float)e.MarginBounds.Width;
			// Total laid-out height, used as the end point for paging.
			this.hHeight = this.docUI.DocumentHeight;
		}

		public void PrintPageBackground(PrintPageEventArgs e)
		{
		}

		/// <summary>
		/// Print, triger by PrintDocument.PrintPage event
		/// </summary>
		/// <param name="e"></param>
		public void PrintPage(PrintPageEventArgs e)
		{
			InitLayout(e);

			// Moves the origin to the top-left margin, then up by hStart, so the document line at
			// hStart lands at the top margin. For example, with hStart 900 and a margin top of
			// 100, document y 900 is drawn at page y 100.
			e.Graphics.TranslateTransform(e.MarginBounds.X, e.MarginBounds.Y);
			e.Graphics.TranslateTransform(0, -hStart);
			RectangleF rect = new Rectangle(new Point(), e.MarginBounds.Size);
			// The paint rectangle is in document coordinates: one margin-area height starting at
			// hStart.
			rect.Y = hStart;
			PaintUIEventArg paintEvt = new PaintUIEventArg(e.Graphics, rect);
			paintEvt.WholeLine = true;
			// The value returned by Paint becomes the start of the next page; printing continues
			// until it reaches hHeight.
			hStart = this.docUI.Paint(paintEvt);
			e.HasMorePages = hStart < hHeight;
		}

		/// <summary>
		/// IPrintElement Members
		/// </summary>
		/// <param name="page"></param>
		public void ApplyPageSettings(PageSettings page)
		{
			page.Landscape = Option.Landscape;
			page.Margins = Option.Margins;
		}

		public bool IsPrintingOutsideHardMargin(PageSettings page)
		{
			return NMPrintDocument.IsOutsideHardMargin(page, Option.Landscape, Option.Margins);
		}

		public void CropMarginByHardMargin(PageSettings page)
		{
			// Overwrites the shared Option margins, so later ApplyPageSettings calls use the
			// cropped values.
			Option.Margins = NMPrintDocument.CropToHardMargin(page, Option.Landscape, Option.Margins);
		}
	}
}
