/*
 * Prints one map as a screenwriting script, page by page. On the first PrintPage call, InitLayout
 * converts the map root into a text document using flags built from Option and hands it to an
 * SWDocUI that lays out the pages. Each later call paints the next page until NumPage is reached.
 * Reset and Dispose drop the layout, so the next print rebuilds it from the current map and
 * options.
 */
using System;
using MineTro.Data;
using MineTro.GUI.ScreenWriter;
using System.Drawing.Printing;
using System.Drawing;
using PowerGui.Text;
using Document = PowerGui.Text.Document;


namespace MineTro.GUI.Printing {
	using SW_INCL = MineTro.Data.SW_INCL;
	public class SWPrintElement : IPrintElement , IDisposable {
		/// <summary>
		/// 出力するマップ
		/// </summary>
		public NMMap Map;
		/// <summary>
		/// 出力オプション
		/// </summary>
		public SWOption Option;

		Document document;
		SWDocUI docUI;
		int currentPage;

		#region IDisposable メンバ

		public void Dispose() {
			this.document = null;
			if (docUI != null)
				docUI.Dispose();
			this.docUI = null;
		}

		#endregion

		#region IPrintElement メンバ

		public void Reset() {
			if (docUI != null)
				docUI.Dispose();
			this.docUI = null;
			this.document = null;
			this.currentPage = 0;
		}

		/// <summary>
		/// Reports true before any layout exists so printing can start. After that it compares the
		/// page counter with the laid-out page count.
		/// </summary>
		public bool MoveMext() {
			if (document == null)
				return true;
			return this.currentPage < this.docUI.NumPage;
		}

		void InitLayout(PrintPageEventArgs e) {
			if (document != null)
				return;
			SW_INCL selectionType = 0;
			// Long text, attached graphics text and branches without script are only requested
			// together with mind map text. Hidden branches and disabled scripts are independent
			// flags.
			if (Option.includeMindMapText) {
				selectionType |= SW_INCL.MM_TEXT;
				if (Option.includeBranchLongText)
					selectionType |= SW_INCL.LONG_TEXT;
				if (Option.includeAttachTextGraphics)
					selectionType |= SW_INCL.ATTACHED_GR_TEXT;
				if (Option.includeBranchWithoutScript)
					selectionType |= SW_INCL.BR_WO_SCRIPT;
			}
			if (Option.includeHiddenBranches)
				selectionType |= SW_INCL.HIDDEN;
			if (Option.allScriptEvenIfDisabled)
				selectionType |= SW_INCL.ALL_SCRIPT;
			this.document = Map.Root.ToScreenWriterDocument(selectionType);
			this.docUI = new SWDocUI();
			docUI.DocumentMap = Map;
			docUI.Document = document;
			this.currentPage = 0;
		}

		public void PrintPageBackground(PrintPageEventArgs e) {

		}

		public void PrintPage(PrintPageEventArgs e) {
			InitLayout(e);

			Rectangle r = SWDocUI.GetPageRectangle(currentPage);
			// Shifts drawing up by the page's top, so this page's slice of the continuous layout
			// lands at the sheet origin.
			e.Graphics.TranslateTransform(0 , -r.Y);
			PaintUIEventArg arg = new PaintUIEventArg(e.Graphics , r);
			arg.Printing = true;
			arg.WholeLine = true;
			arg.SelectionBack = Color.Empty;
			docUI.Paint(arg);

			currentPage++;
			// Tells the print loop to stop once the counter reaches the page count computed by the
			// layout.
			e.HasMorePages = currentPage < this.docUI.NumPage;
		}

		public void ApplyPageSettings(PageSettings page) {
			page.Landscape = false;
			page.Margins = new Margins();
		}

		public bool IsPrintingOutsideHardMargin(PageSettings page) {
			return false;
		}

		public void CropMarginByHardMargin(PageSettings page) {
			
		}

		#endregion


		#region -- nested public classes --

		/// <summary>
		/// SWPrintElement出力オプション
		/// </summary>
		public class SWOption {
			public bool includeMindMapText;
			public bool includeBranchLongText;
			public bool includeAttachTextGraphics;
			public bool includeBranchWithoutScript;
			public bool includeHiddenBranches;
			public bool allScriptEvenIfDisabled;

			public PaperKind paperKind;
		}

		#endregion

	}
}
