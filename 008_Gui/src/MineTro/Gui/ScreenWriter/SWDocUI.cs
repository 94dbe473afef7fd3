/*
 * Lays out and paints a screenplay document on a fixed character grid of 61 columns by 59 rows per
 * page, with pages 8.5 by 11 inches stacked vertically at fixed margins. Setting Document builds
 * one LineInfo per document line, recording its style, its height in grid rows (wrapped rows plus
 * blank rows before it) and its starting row (YOffset). Document edits arrive through
 * HDocumentChanged, which rebuilds the affected LineInfo entries, shifts the offsets of every
 * later line and raises DocumentChanged with a pixel rectangle to repaint. Painting, caret
 * placement, hit testing and cursor movement all convert between pixels, inches, grid cells and
 * character offsets through the static conversion helpers, using the per-style width, indent,
 * alignment and case tables.
 */
using System;
using System.Drawing;
using MineTro.Data;
using PowerGui.Text;
using Document = PowerGui.Text.Document;
using PowerGui.Utils;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Globalization;

namespace MineTro.GUI.ScreenWriter
{
	/// <summary>
	/// Paint the Document
	/// </summary>
	public class SWDocUI : IDocumentUI, IDisposable
	{
		#region Document Styles

		/// <summary>
		/// How LineInfo.Paint changes letter case when drawing; the stored text itself is never
		/// changed.
		/// </summary>
		public enum CaseStyle
		{
			asTyped,
			UPPER,
			FirstUpper
		}

		/// <summary>
		/// Scene and CharacterName are the only styles this reports true for.
		/// </summary>
		public static bool IsLineAutoComplete(SWStyle style)
		{
			switch (style)
			{
				case SWStyle.Scene:
				case SWStyle.CharacterName:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// General and any style not listed uppercase only the first text character of the logical
		/// line; Parenthetical is drawn exactly as typed.
		/// </summary>
		public static CaseStyle GetLineCase(SWStyle style)
		{
			switch (style)
			{
				case SWStyle.Scene:
				case SWStyle.CharacterName:
				case SWStyle.Transition:
				case SWStyle.Shot:
					return CaseStyle.UPPER;
				case SWStyle.General:
				default:
					return CaseStyle.FirstUpper;
				case SWStyle.Parenthetical:
					return CaseStyle.asTyped;
			}
		}

		/// <summary>
		/// Number of blank grid rows drawn above a line of this style. It is added into LineInfo
		/// height, so a Scene line that wraps to one row occupies two rows.
		/// </summary>
		public static int GetLineBefore(SWStyle style)
		{
			switch (style)
			{
				case SWStyle.Scene:
				case SWStyle.Action:
				case SWStyle.CharacterName:
				case SWStyle.Transition:
				case SWStyle.Shot:
				case SWStyle.Title:
					return 1;
				case SWStyle.General:
				default:
					return 0;
			}
		}

		public static TextAlignment GetLineAlignment(SWStyle style)
		{
			switch (style)
			{
				case SWStyle.Transition:
					return TextAlignment.Right;
				case SWStyle.Title:
					return TextAlignment.Center;
				case SWStyle.Scene:
				case SWStyle.CharacterName:
				case SWStyle.Parenthetical:
				case SWStyle.Dialogue:
				case SWStyle.Shot:
				case SWStyle.General:
				default:
					return TextAlignment.Left;
			}
		}

		/// <summary>
		/// Wrap width in characters, used by GetVisualLines. Styles not listed, such as Action and
		/// Title, fall to the full 61 columns.
		/// </summary>
		public static int GetLineWidth(SWStyle style)
		{
			switch (style)
			{
				case SWStyle.CharacterName:
					return 38;
				case SWStyle.Parenthetical:
					return 24;
				case SWStyle.Dialogue:
					return 35;
				case SWStyle.Transition:
					return 16;
				case SWStyle.Scene:
				case SWStyle.General:
				default:
					return COLUMN;
			}
		}

		/// <summary>
		/// Starting column for left-aligned lines. Right and centered lines compute their column
		/// from the fragment length and ignore this.
		/// </summary>
		public static int GetLineIndent(SWStyle style)
		{
			switch (style)
			{
				case SWStyle.Scene:
				case SWStyle.Action:
				case SWStyle.Transition:
					return 0;
				case SWStyle.CharacterName:
					return 21;
				case SWStyle.Parenthetical:
					return 16;
				case SWStyle.Dialogue:
					return 11;
				case SWStyle.General:
				case SWStyle.Shot:
				case SWStyle.Title:
				default:
					return 0;
			}
		}

		#endregion

		#region Metrics for font and screen

		/// <summary>
		/// Grid size per page: 61 columns span the 5.5 inch text width and 59 rows span the 8.5
		/// inch text height. All grid, inch and page arithmetic below depends on these two values.
		/// </summary>
		public const int COLUMN = 61;
		public const int ROW = 59;

		private Font font;
		private  SizeF fontSize;
		/// <summary>
		/// Optional settings for continuation and "more" texts. When it is null, Paint and
		/// LineInfo.Paint skip every page-break annotation.
		/// </summary>
		public NMMap DocumentMap;

		/// <summary>
		/// Builds the 12 point font once and caches it until Dispose. Families are ranked by slot,
		/// and the first installed one wins.
		/// </summary>
		public Font GetFont()
		{
		    if (font == null)
			{
				// Slot 3 is preset to the generic monospace family, so the selection loop below
				// always stops by index 3 at the latest.
				FontFamily[] defaultFamilies = new FontFamily[] { null, null, null, FontFamily.GenericMonospace };
				// A temporary form exists only to obtain a Graphics for enumerating installed
				// families; both are disposed before the font is made.
				using (var control = new Form())
				using (var d = control.CreateGraphics())
				{
					foreach (FontFamily family in FontFamily.GetFamilies(d))
						switch (family.Name)
						{
							case "Courier Final Draft":
								defaultFamilies[0] = family;
								break;
							case "Courier New":
								defaultFamilies[1] = family;
								break;
							case "Courier":
								defaultFamilies[2] = family;
								break;
						}
				}

				FontFamily fontFamily = null;
				for (int i = 0; fontFamily == null; i++)
					fontFamily = defaultFamilies[i];

				font = new Font(fontFamily, 12);
			}

			return font;
		}

		/// <summary>
		/// Measures the cached font once and keeps the character cell size in pixels. An empty size
		/// means it has not been measured yet.
		/// </summary>
		public SizeF GetFontSize()
		{
			if (fontSize == Size.Empty)
			{
				using (var sg = new ScreenGraphics())
				using (var tm = new NScribe.TextMetric(GetFont(), sg.Graphics))
				{
					fontSize.Width  = tm.AveCharWidth;
					fontSize.Height = tm.Height;
				}
			}

			return fontSize;
		}

		/// <summary>
		/// Pixels to inches by dividing by the screen DPI; at 96 DPI, 144 pixels become 1.5 inches.
		/// </summary>
		public static PointF ToInches(PointF p)
		{
			Size dpi = GuiUtility.ScreenDpi;
			return new PointF(p.X / dpi.Width, p.Y / dpi.Height);
		}

		public static SizeF ToInches(SizeF p)
		{
			Size dpi = GuiUtility.ScreenDpi;
			return new SizeF(p.Width / dpi.Width, p.Height / dpi.Height);
		}

		public static RectangleF ToInches(RectangleF r)
		{
			Size dpi = GuiUtility.ScreenDpi;
			float width  = dpi.Width;
			float height = dpi.Height;
			return new RectangleF(r.X / width, r.Y / height, r.Width / width, r.Height / height);
		}

		/// <summary>
		/// Inches to pixels, rounded to the nearest whole pixel; at 96 DPI, 1.5 inches become 144.
		/// </summary>
		public static Point ToPixels(PointF p)
		{
			Size dpi = GuiUtility.ScreenDpi;
			return new Point((int)Math.Round(p.X * dpi.Width), (int)Math.Round(p.Y * dpi.Height));
		}

		public static Size ToPixels(SizeF s)
		{
			Size dpi = GuiUtility.ScreenDpi;
			return new Size((int)Math.Round(s.Width * dpi.Width), (int)Math.Round(s.Height * dpi.Height));
		}

		public static Rectangle ToPixels(RectangleF r)
		{
			Size dpi = GuiUtility.ScreenDpi;
			return Rectangle.Round(new RectangleF(r.X * dpi.Width, r.Y * dpi.Height, r.Width * dpi.Width, r.Height * dpi.Height));
		}

		/// <summary>
		/// Column is rounded, so a point in the right half of a cell maps to the boundary after it.
		/// Row is floored, so any point inside a row maps to that row.
		/// </summary>
		public static Point PixelsToGrid(PointF p)
		{
			PointF f = PixelsToFloatGrid(p);
			p.X = (int)Math.Round(f.X);
			p.Y = (int)Math.Floor(f.Y);
		    return Point.Round(p);
		}

		/// <summary>
		/// Pixel to fractional grid position. At 96 DPI, pixel (240, 1152) is (2.5, 12) inches,
		/// giving page 1, xg 1.0 and yg -0.25. X becomes 1.0*61/5.5 ≈ 11.09, and Y clamps to 0 and
		/// then becomes row 59.
		/// </summary>
		public static PointF PixelsToFloatGrid(PointF p)
		{
			PointF loc = new PointF();
			PointF pg = ToInches(p);

			// default page size
			int yPage = (int)(pg.Y / 11);
			// The int cast truncates toward zero, so a point slightly above the first page would
			// get page 0 without this step down to page -1.
			if (pg.Y < 0) yPage--;

			// default margin
			float xg = pg.X - 1.50F;
			float yg = pg.Y - yPage * 11 - 1.25F;

			// ScreenWriter 61 char/line 59 line/page

			loc.X = xg * COLUMN / 5.50F;
			// Clicks in the margins clamp to the first or last column and row of the page text
			// area.
			if (loc.X < 0) loc.X = 0;
			if (loc.X > 60) loc.X = 60;

			loc.Y = yg * ROW / 8.5F;
			if (loc.Y < 0) loc.Y = 0;
			if (loc.Y > 59) loc.Y = 59;
			// Converts the row within the page to an absolute row across all pages.
			loc.Y += yPage * ROW;

			return loc;
		}

		public static PointF GridToInches(Point xy)
		{
			return GridToInches(xy.Y, xy.X);
		}

		/// <summary>
		/// Grid cell to its top-left corner in inches. Row 60, column 10 gives page 1 and row 1 of
		/// it, so X = 1.5 + 10*5.5/61 ≈ 2.40 and Y = 11 + 1.25 + 8.5/59 ≈ 12.39.
		/// </summary>
		public static PointF GridToInches(int row, int col)
		{
			// default page size: 8.5 x 11 inch
			// default margin: left 1.5 inches, top 1.25 inches

			// 61 columns = 5.5 inches
			// 59 rows    = 8.5 inches

			int yPage;

			// Floor division for negative rows: row -1 gives (-59)/59 = -1, not 0.
			if (row >= 0)
				yPage = row / ROW;
			else
				yPage = (row - 58) / ROW;

			int xRow = col;
			int yRow = row - yPage * ROW;

			PointF p = new PointF(1.50F, yPage * 11 + 1.25F);	// left margin and the top of the current page

			p.X += xRow * 5.50F / COLUMN;
			p.Y += yRow * 8.50F / ROW;

			return p;
		} 

		public static Point GridToPixels(Point xy)
		{
			return ToPixels(GridToInches(xy));
		}

		/// <summary>
		/// Whole-page rectangle in pixels; page n starts at n*11 inches with no gap between pages.
		/// </summary>
		public static Rectangle GetPageRectangle(int pageNum)
		{
			return ToPixels(new RectangleF(0, pageNum * 11, 8.5F, 11));
		}

		/// <summary>
		/// Pages needed for the rows in use; the end row is exclusive. Ending at row 59 gives 1
		/// page, and ending at row 60 gives 2.
		/// </summary>
		public int NumPage
		{
			get
			{
				if (document == null)
					return 0;

				int last = lines.Count-1;

				int maxYOffset = lines[last].YOffset + lines[last].Height;

				return (maxYOffset-1) / ROW + 1;
			}
		}

		/// <summary>
		/// Page holding an absolute row, rounding down for negatives: 120 gives 2, -59 gives -1 and
		/// -60 gives -2.
		/// </summary>
		public static int GetPage(int yGridOffset)
		{
			if (yGridOffset >= 0)
				return yGridOffset / ROW;
			else
				return (yGridOffset - 58) / ROW;
		}

		public static int GetPageYOffset(int pageNum)
		{
			return pageNum * ROW;
		}

		public int GetLineIndex(int yOffset)
		{
			if (lines == null || lines.Count == 0)
				return -1;

			if (yOffset <= 0)
				return 0;
			
			if (yOffset >= lines[lines.Count-1].YOffset)
				return lines.Count-1;
			
			int i = 0;
			int j = lines.Count - 1;
			int m = j / 2;

			while(i < j)
			{
				LineInfo li = lines[m];

				if (yOffset < li.YOffset)
					j = m - 1;
				else if (yOffset >= li.YOffset + li.Height)
					i = m + 1;
				else
					return m;

				m = (i + j) / 2;
			}

			// When the search narrows without an exact hit, i is returned as the nearest
			// candidate.
			return i;
		}

		/// <summary>
		/// Subtracts one because YOffset + Height is the first row after the line.
		/// </summary>
		public int GetLastPage()
		{
			if (lines == null || lines.Count == 0)
				return 0;

			LineInfo last = lines[lines.Count-1];
			return GetPage(last.YOffset + last.Height - 1);
		}

		/// <summary>
		/// Swapping the selection ends writes back into the event argument, so the caller sees them
		/// in ascending order.
		/// </summary>
		public TextSelectionArea GetSelectionRegion(PaintUIEventArg e)
		{
			TextSelectionArea r = new TextSelectionArea();

			if (document == null)
				return r;

			// first start is always less than last end.
			if (e.SelectionEnd < e.SelectionStart)
			{
				int temp = e.SelectionStart;
				e.SelectionStart = e.SelectionEnd;
				e.SelectionEnd = temp;
			}

			if (e.SelectionStart == e.SelectionEnd || e.SelectionEnd <= 0)
				return r;

			int lineStart = document.Text.GetLineIndex(e.SelectionStart);
			int lineEnd   = document.Text.GetLineIndex(e.SelectionEnd);

			return r;
		}

		/// <summary>
		/// Paints the pages and lines that intersect e.Rectangle in inch units. Page backgrounds,
		/// page numbers, scene annotations and the watermark are drawn first. Then every visible
		/// line is drawn twice: first its selection background, then its text, so text is never
		/// covered by a later highlight.
		/// </summary>
		public float Paint(PaintUIEventArg e)
		{
			if (document == null)
				return 0;

			// first start is always less than last end.
			if (e.SelectionEnd < e.SelectionStart)
			{
				int temp = e.SelectionStart;
				e.SelectionStart = e.SelectionEnd;
				e.SelectionEnd = temp;
			}

			Point start = PixelsToGrid(e.Rectangle.Location);
			// Starts one row above the clip top so a row cut by the top edge is still included.
			int startIndex = start.Y-1;
			if (startIndex < 0) startIndex = 0;

			Point bottom = PixelsToGrid(new PointF(0, e.Rectangle.Bottom));
			int bottomIndex = bottom.Y;

			int maxYOffset = lines[lines.Count-1].YOffset + lines[lines.Count-1].Height;

			// Keeps the bottom row within the document so the line lookup stays in range.
			if (bottomIndex > maxYOffset)
				bottomIndex = maxYOffset;

			int lineStart = GetLineIndex(startIndex);
			int lineEnd   = GetLineIndex(bottomIndex);
			// The container restores the clip and PageUnit changed below, even if drawing throws.
			GraphicsContainer state = e.Graphics.BeginContainer();
			try
			{
				e.Graphics.SetClip(e.Rectangle);
				// Inch units let the page rectangles and GridToInches results be used directly as
				// drawing coordinates.
				e.Graphics.PageUnit = GraphicsUnit.Inch;

				int pageStart = GetPage(startIndex);
				int pageEnd   = GetPage(bottomIndex);

				// Finds the page of the nearest Scene line before the first visible page, scanning
				// back from the line just before that page's first row. It stays -1 if no scene
				// precedes it.
				int currentScenePage = -1;
				int l = GetLineIndex(pageStart * ROW);
				while (l-- > 0)
				{
					if (lines[l].SWStyle == SWStyle.Scene)
					{
						currentScenePage = GetPage(lines[l].YOffset);
						break;
					}
				}

				// paint all page rules
				for (int pageIndex = pageStart; pageIndex <= pageEnd; pageIndex++)
				{
					// The full sheet of this page in inches; on screen it is filled white and
					// outlined, and when printing the paper is left as is.
					RectangleF r = new RectangleF(0F, 11 * pageIndex, 8.5F, 11);		// unit is inches

					if (!e.Printing)
					{
						e.Graphics.FillRectangle(Brushes.White, r);

						using (Pen pen = new Pen(Color.LightGray, 0))
							e.Graphics.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
					}

					// Page numbers are shown from the second page on, as the 1-based number
					// followed by a period.
					if (pageIndex > 0)
					{
						string pageString = (pageIndex+1) + ".";
						PointF pageStringPoint = new PointF(7.0F, 0.625F + pageIndex * 11);
						// 0.09016393 inches is one column (5.5/61), so the number's right edge
						// ends at 7.0 inches, the right edge of the text area.
						pageStringPoint.X -= pageString.Length * 0.09016393F;

						e.Graphics.DrawString(pageString, GetFont(), Brushes.Black, pageStringPoint);
					}

					// Line indexes at this page's first row and last row; both are clamped by
					// GetLineIndex.
					int lineBegin = GetLineIndex(pageIndex * ROW);
					int pageLineEnd = GetLineIndex((pageIndex + 1) * ROW - 1);

					{
						if (DocumentMap != null)
						{
							string continued = DocumentMap.SwSceneTONPageText ?? "";
							string more = DocumentMap.SwDialogueBOPageText ?? "";

							// Shows the continued text at the top when a scene is running and this
							// page does not open with a Scene line.
							if (DocumentMap.IsSwSceneTONPage && currentScenePage > -1 && lineBegin < lines.Count)
							{
								if (lines[lineBegin].SWStyle != SWStyle.Scene)
								{
									string text = continued;
									int pages = pageIndex - currentScenePage;

									// With the option set, the page distance is appended: a scene
									// starting on page index 3 gives (3) on page index 6.
									if (pages > 1 && DocumentMap.IsSceneContNoSwitch)
										text = string.Format("{0} ({1})", continued, pages);

									// 17/ROW inches is two grid rows, so the text sits two rows
									// above the top margin.
									PointF p = new PointF(1.5F, 1.25F + 11 * pageIndex - 17.0F / ROW);
									e.Graphics.DrawString(text, GetFont(), Brushes.Black, p);      
								}
							}

							// A Scene line on this page becomes the running scene for the
							// following pages and for the bottom-of-page check below.
							for (int l2 = lineBegin; l2 <= pageLineEnd && l2 < lines.Count; l2++)
							{
								if (lines[l2].SWStyle == SWStyle.Scene)
								{
									currentScenePage = pageIndex;
									break;
								}
							}

							int lineEnd2 = GetLineIndex((pageIndex + 1) * ROW);

							// The "more" text goes at the bottom of every page but the last while
							// a scene is running, unless the next page opens with a Scene line.
							if (DocumentMap.IsSwSceneBOPage && currentScenePage > -1 && pageIndex < GetLastPage() && lines[lineEnd2].SWStyle != SWStyle.Scene)
							{
								// One row below the text area's bottom (1.25 + 8.5 = 9.75 inches),
								// right-aligned to 7.0 inches like the page number.
								PointF p = new PointF(7.0F, 9.75F + 11 * pageIndex + 8.5F / ROW);
								p.X -= more.Length * 0.09016393F;
								e.Graphics.DrawString(more, GetFont(), Brushes.Black, p);
							}
						}
					}

					// A watermark is drawn over each painted page whenever the runtime flag
					// reports no screenwriter license.
					if (!NMRuntime.ScreenwriterLicensed)
						Watermark.Draw(e.Graphics, r);
				}

				// Widens the range by one line on each side so lines whose wrapped rows straddle
				// the clip edges are drawn in full.
				lineStart--;
				if (lineStart < 0)
					lineStart = 0;

				lineEnd++;
				if (lineEnd >= lines.Count)
					lineEnd = lines.Count - 1;

				for (int n = lineStart; n <= lineEnd; n++)
					lines[n].Paint(this, e, true);

				for (int n = lineStart; n <= lineEnd; n++)
					lines[n].Paint(this, e, false);
			}
			finally
			{
				e.Graphics.EndContainer(state);
			}

			// return estimated value of the document heigth
			Point last = PixelsToGrid(new PointF(0, e.Rectangle.Bottom));
			// Returns the pixel Y of the grid row at the clip bottom, as an estimate of the
			// painted height.
			int y = last.Y;

			return GridToPixels(new Point(0, y)).Y;
		}

		/// <summary>
		/// Caret offset one visual row up. If the moved row lands in the blank rows above the
		/// line's text, the row becomes the last row of the previous line and that line is
		/// hit-tested instead, with the column kept.
		/// </summary>
		public int LineUp(int offset)
		{
			if (document == null || document.Length == 0)
				return 0;

			int i = document.Text.GetLineIndex(offset);

			int lineOffset;
			int lineLength;

			Point point = lines[i].GetGridLocation(this, offset, out lineOffset, out lineLength);

			int LineBefore = GetLineBefore(lines[i].SWStyle);
			int yOffset = lines[i].YOffset;

			point.Y--;
			if (point.Y < yOffset + LineBefore)
			{
				point.Y = yOffset - 1;
				i--;
				if (i < 0)
					i = 0;
			}

			return lines[i].HitTest(this, point);
		}

		/// <summary>
		/// Pixel point to character offset: the grid row selects the line, and that line resolves
		/// the column.
		/// </summary>
		public int HitTest(PointF location)
		{
			if (document == null)
				return -1;

			Point p = PixelsToGrid(location);

			int index = GetLineIndex(p.Y);
			return lines[index].HitTest(this, p);
		}

		/// <summary>
		/// Pixel position of a character offset, plus the start and length of the visual row that
		/// holds it.
		/// </summary>
		public Point GetLocation(int offset, out int lineStart, out int len)
		{
			if (document == null)
			{
				lineStart = 0;
				len = 0;
				return Point.Empty;
			}
	        
			int i = document.Text.GetLineIndex(offset);
       
			return lines[i].GetLocation(this, offset, out lineStart, out len);
		}

		#endregion

		#region Low Level Document UI

		private EventHandler<DocumentUIEventArgs> documentChanged;
        /// <summary>
        /// Both accessors are synchronized on this instance, so concurrent subscribe and
        /// unsubscribe calls serialize.
        /// </summary>
        public event EventHandler<DocumentUIEventArgs> DocumentChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { documentChanged += value; }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { documentChanged -= value; }
        }

		public SizeF DocumentPreferredSize
		{
			get { return DocumentSize; }
		}

		/// <summary>
		/// Width and height in pixels to the bottom-right of the page that holds the row just after
		/// the last line.
		/// </summary>
		public SizeF DocumentSize
		{
			get
			{
                int maxYOffset = lines[lines.Count-1].YOffset + lines[lines.Count-1].Height;
                RectangleF r = GetPageRectangle(GetPage(maxYOffset));

				return new SizeF(r.Right, r.Bottom);
			}
		}

		public float DocumentHeight
		{
			get { return DocumentSize.Height; }
		}

		/// <summary>
		/// Caret cell for an offset: the offset is clamped to the document, placed in pixels,
		/// shifted 4 right and 1 down, and sized to one character cell. The tight bounds drop the
		/// top 3 pixels.
		/// </summary>
		public void GetNextChar(int offset, out RectangleF tightBounds, out RectangleF lineBounds)
		{
			if (offset < 0)
				offset = 0;
			if (offset > Document.Length)
				offset = Document.Length;

			int lineStart;
			int lineLength;
			Point point = GetLocation(offset, out lineStart, out lineLength);
			SizeF size = GetFontSize();
		    point += new Size(4, 1);
			lineBounds  = new RectangleF(point, size);
			tightBounds = lineBounds;
			tightBounds.Y += 3;
			tightBounds.Height -= 3;
		}

		/// <summary>
		/// Only the visual-row start and length are wanted; the location is discarded.
		/// </summary>
		public void GetLineInfo(int offset, out int startOffset, out int len)
		{
			GetLocation(offset, out startOffset, out len);
		}

		/// <summary>
		/// Next caret offset in the given direction. Character and Line moves step by one; Word
		/// moves scan character categories. The result is always clamped to [0, document length].
		/// </summary>
		public int NextOffset(int offset, bool forward, ScriptMove move)
		{
			if (Document == null)
				return offset;

			int result;

			switch (move)
			{
				case ScriptMove.Character:
				case ScriptMove.Line:
				default:
					if (forward)
						result = offset + 1;
					else
						result = offset - 1;
					break;
				case ScriptMove.Word:
					if (forward)
					{
						if (offset >= document.Length)
							result = offset;
						else
						{
							SimpleCat oldCat = GetSimpleCat(document.Text[offset]);
							bool oldIsSpace = (oldCat == SimpleCat.WhiteSpace);

							// changeCount is reset on every pass, so the scan stops at the first
							// category change that follows a non-whitespace character. In "ab
							// cd", moving from 0 stops at 2 (after "ab"), and moving from 2 skips
							// the spaces and stops at 6, the end of "cd".
							int changeCount = 0;
							int i;

							for (i = offset; i < document.Length; i++)
							{
								SimpleCat cat = GetSimpleCat(document.Text[i]);

								if (cat != oldCat)
									changeCount++;

								oldCat = cat;

						        if (changeCount > 1 || (changeCount > 0 && !oldIsSpace))
						        {
						            break;
						        }

						        changeCount = 0;
								oldIsSpace = (cat == SimpleCat.WhiteSpace);
							}

							result = i;
						}
					}
					else
					{
						// An offset at the end steps back onto the last character so the index
						// below is valid.
						if (offset >= document.Length)
							offset = document.Length - 1;

						if (offset < 1)
							result = 0;
						else
						{
							// Scanning backward, it stops where the category changes before a
							// non-whitespace run. From offset 4 in "ab cd", the scan breaks at the
							// space and returns 3, the start of "cd".
							SimpleCat oldCat = GetSimpleCat(document.Text[offset - 1]);
							bool oldIsSpace = (oldCat == SimpleCat.WhiteSpace);

							int changeCount = 0;
							int i;

							for (i = offset; i-- > 0;)
							{
								SimpleCat cat = GetSimpleCat(document.Text[i]);

								if (cat != oldCat)
									changeCount++;

								oldCat = cat;

						        if (changeCount > 1 || (changeCount > 0 && !oldIsSpace))
						        {
						            break;
						        }

						        changeCount = 0;
								oldIsSpace = (cat == SimpleCat.WhiteSpace);
							}

							result = i + 1;
						}
					}
					break;
			}

			if (result < 0)
				return 0;

			if (result > document.Length)
				return document.Length;

			return result;
		}

		/// <summary>
		/// Coarse category of a character for word moves and for wrap points in GetVisualLines.
		/// Letters, digits and unlisted categories count as Text.
		/// </summary>
		public static SimpleCat GetSimpleCat(char c)
		{
			switch (Char.GetUnicodeCategory(c))
			{
				case UnicodeCategory.EnclosingMark:
				case UnicodeCategory.ConnectorPunctuation:
				case UnicodeCategory.DashPunctuation:
				case UnicodeCategory.OpenPunctuation:
				case UnicodeCategory.ClosePunctuation:
				case UnicodeCategory.InitialQuotePunctuation:
				case UnicodeCategory.FinalQuotePunctuation:
				case UnicodeCategory.OtherPunctuation:
				case UnicodeCategory.MathSymbol:
				case UnicodeCategory.CurrencySymbol:
				case UnicodeCategory.OtherSymbol:
				case UnicodeCategory.OtherNotAssigned:
					return SimpleCat.Symbol;
				// Control characters that are whitespace, such as tab and newline, count as
				// WhiteSpace; other control characters count as Control.
				case UnicodeCategory.Control:
					if (Char.IsWhiteSpace(c))
						return SimpleCat.WhiteSpace;
					return SimpleCat.Control;
				case UnicodeCategory.ModifierLetter:
				case UnicodeCategory.NonSpacingMark:
				case UnicodeCategory.Format:
				case UnicodeCategory.Surrogate:
				case UnicodeCategory.PrivateUse:
				case UnicodeCategory.ModifierSymbol:
					return SimpleCat.Control;
				case UnicodeCategory.UppercaseLetter:
				default:
					return SimpleCat.Text;
				case UnicodeCategory.SpacingCombiningMark:
				case UnicodeCategory.SpaceSeparator:
				case UnicodeCategory.LineSeparator:
				case UnicodeCategory.ParagraphSeparator:
					return SimpleCat.WhiteSpace;
			}
		}
		public enum SimpleCat
		{
			Symbol,
			WhiteSpace,
			Control,
			Text
		}

		/// <summary>
		/// Wrapping is fixed by the style widths; the setter is ignored.
		/// </summary>
		public bool WordWrap
		{
			get { return true; }
			set {}
		}

		/// <summary>
		/// Reports 11 inches in pixels; the setter is ignored.
		/// </summary>
		public float LineWidth
		{
			get { return ToPixels(new SizeF(11, 0)).Width; }
			set {}
		}


		#endregion
		#region Document Changed Handling

		/// <summary>
		/// The attached document; lines holds one LineInfo per document line while this is set.
		/// </summary>
		Document document;

		public Document Document
		{
			get { return document; }

			// Detaches the old document, rebuilds line layout for the new one and raises repaint
			// events. Assigning the same document again does nothing.
			set
			{
				if (document == value)
					return;

				int oldMaxLine = document == null ? 0 : document.LineCount;
				if (document != null)
				{
					// Unsubscribing first stops edits to the old document from reaching the line
					// list, which is dropped below.
					document.DocumentChanged -= HDocumentChanged;

					LineInfo last = lines[lines.Count-1];
					// Invalidates the old document's whole extent while its lines are still in
					// place.
					RefreshFromLine(null, 0, last.YOffset + last.Height);
				}
				lines = null;
				document = value;
				if (document != null)
				{
					document.DocumentChanged += HDocumentChanged;

					// GetLinesInfo leaves every YOffset at 0, so UpdateYOffsets must run before
					// any lookup or paint.
					lines = GetLinesInfo(document, 0, document.LineCount);
					UpdateYOffsets(0);

                    LineInfo last = lines[lines.Count - 1];
                    RefreshFromLine(null, 0, last.YOffset + last.Height);
				}
				if (lines != null)
					RefreshFromLine(null, 0, oldMaxLine);
			}
		}

		/// <summary>
		/// Keeps lines in step with an edit covering document lines LineStart to LineEndBefore,
		/// which now span LineStart to LineEndAfter.
		/// </summary>
		private void HDocumentChanged(object sender, DocumentEventArgs e)
		{
			int lineCountOld = e.LineEndBefore - e.LineStart + 1;
			int lineCountNew = e.LineEndAfter - e.LineStart + 1;
            // The old bottom row is taken before any change so the repaint also covers rows freed
            // when the text shrinks.
            int oldMaxLine = lines[lines.Count - 1].YOffset + lines[lines.Count - 1].Height;

			// Edit within one line: the LineInfo is re-measured in place, keeping its YOffset.
			// Only that line is repainted unless its height changed, which shifts all later lines
			// and needs a repaint to the end.
			if (lineCountOld == lineCountNew && lineCountOld == 1)
			{
				int heightOld = lines[e.LineStart].Height;
                lines[e.LineStart].Set(document, e.LineStart);

				UpdateYOffsets(e.LineStart);

				if (heightOld != lines[e.LineStart].Height)
					RefreshFromLine(e, e.LineStart, oldMaxLine);
				else
					RefreshLine(e, e.LineStart);

				return;
			}

			// The replacement entries are built before the old range is removed, then spliced in
			// at the same index.
			List<LineInfo> list = GetLinesInfo(document, e.LineStart, lineCountNew);

			lines.RemoveRange(e.LineStart, lineCountOld);
			lines.InsertRange(e.LineStart, list);
                        
            UpdateYOffsets(e.LineStart-1);

			RefreshFromLine(e, e.LineStart, oldMaxLine);
		}

		/// <summary>
		/// Raises DocumentChanged with a full-width rectangle from the top of the given line to the
		/// bottom of the page holding the larger of the new and old end rows. It does nothing when
		/// there are no subscribers.
		/// </summary>
		private void RefreshFromLine(DocumentEventArgs e, int line, int oldMaxLine)
		{
			if (documentChanged == null)
			    return;
			
            Point topLeft = GridToPixels(new Point(0, lines[line].YOffset));
			int maxYOffset = lines[lines.Count-1].YOffset + lines[lines.Count-1].Height;
            if (oldMaxLine > maxYOffset)
                maxYOffset = oldMaxLine;

            Rectangle page  = GetPageRectangle(GetPage(maxYOffset));
			Rectangle inval = new Rectangle(0,topLeft.Y, page.Width, page.Bottom - topLeft.Y);
		    documentChanged(this, new DocumentUIEventArgs(e, inval));
		}

		/// <summary>
		/// Repaints just one line's rows: 11 inches wide, from its first row down through one
		/// character height past its last row, grown by 5 pixels on every side.
		/// </summary>
		private void RefreshLine(DocumentEventArgs e, int line)
		{
			if (documentChanged == null)
			    return;
			
            Point topLeft = GridToPixels(new Point(0, lines[line].YOffset));
		    Point bottomRight = GridToPixels(new Point(0, lines[line].YOffset + lines[line].Height - 1));
            Size size = ToPixels(new SizeF(11, 0));
            SizeF textSize = GetFontSize();

		    RectangleF inval = new RectangleF(0F, topLeft.Y, size.Width, bottomRight.Y - topLeft.Y + textSize.Height);
            inval.Inflate(5, 5);
		    documentChanged(this, new DocumentUIEventArgs(e, inval));
		}

		/// <summary>
		/// Trusts the YOffset of the entry at indexStart and reassigns the LineIndex and YOffset of
		/// every later entry by adding up heights. Entries before indexStart are left untouched.
		/// </summary>
		private void UpdateYOffsets(int indexStart)
		{
			if (lines == null)
				return;

			if (indexStart < 0)
				indexStart = 0;

			if (indexStart >= lines.Count)
				return;

			lines[indexStart].LineIndex = indexStart;
			
			int yOffset = lines[indexStart].YOffset + lines[indexStart].Height;

			for (int i = indexStart+1; i < lines.Count; i++)
			{
				lines[i].LineIndex = i;
				lines[i].YOffset = yOffset;

				yOffset += lines[i].Height;
			}
		}

		#endregion
		#region LineInfo handling

		/// <summary>
		/// Layout of one document line: style, document line index, height in grid rows and
		/// starting row. Visual rows are recomputed from the document text on every call that needs
		/// them.
		/// </summary>
		public class LineInfo
		{
			SWStyle		lineStyle;
			int         lineIndex;
			int         height;

            /// <summary>
            /// Absolute grid row where this line's blank rows begin; it is set by
            /// SWDocUI.UpdateYOffsets.
            /// </summary>
            public int YOffset;

            /// <summary>
            /// Re-reads the style and re-measures the height as the wrapped row count plus the
            /// blank rows before the line.
            /// </summary>
            public void Set(Document doc, int lineIndex)
			{
				this.lineIndex = lineIndex;
				lineStyle      = SWUtility.GetStyle(doc, lineIndex);
				height = GetVisualLines(doc).Count + GetLineBefore(lineStyle);
			}

			/// <summary>
			/// Splits the line's text, without its newline, into rows of at most the style width.
			/// Breaks go at a space boundary where possible; the space stays at the end of the
			/// earlier row. With width 5, "ab cdefg" becomes "ab " and "cdefg".
			/// </summary>
			public List<Fragment> GetVisualLines(Document doc)
			{
				List<Fragment> list = new List<Fragment>();
				Fragment text = doc.Text.GetLine(lineIndex);

				if (text.Length > 0 && text[text.Length-1] == '\n')
					text.Length--;

				int LineWidth = GetLineWidth(lineStyle);

				int offset = 0;
				// The do-while always yields at least one fragment, so an empty line still
				// occupies one row.
				do
				{
					int len    = LineWidth;

					if (offset + len >= text.Length)
					{
						list.Add(new Fragment(text, offset, text.Length - offset));
						return list;
					}

					// Shortens the row until the cut falls next to whitespace or control
					// characters on either side.
					while (len > 0)
					{
						SimpleCat cat1 = GetSimpleCat(text[offset+len-1]);
						SimpleCat cat2 = GetSimpleCat(text[offset+len]);

						bool cat1IsSpace = cat1 == SimpleCat.Control || cat1 == SimpleCat.WhiteSpace;
						bool cat2IsSpace = cat2 == SimpleCat.Control || cat2 == SimpleCat.WhiteSpace;

						if ((cat1IsSpace != cat2IsSpace) || cat1IsSpace)
							break;

						len--;
					}

					// A run with no break point inside the width is cut hard at the full width.
					if (len == 0)
						len = LineWidth;

					Fragment fragment = new Fragment(text, offset, len);

					offset += len;
					list.Add(fragment);

				} while (offset < text.Length);

				return list;
			}

			#region Public Data and Methods

			public SWStyle SWStyle
			{
				get { return lineStyle; }
			}

			public int LineIndex
			{
				get { return lineIndex; }
				internal set { lineIndex = value; }
			}

			public int Height
			{
				get { return height; }
			}

			/// <summary>
			/// Draws this line; selection true draws only the highlight, and false draws only the
			/// text and dialogue page-break annotations. Rows come from YOffset, plus the blank
			/// rows before the line, plus the visual row index.
			/// </summary>
			public void Paint(SWDocUI doc, PaintUIEventArg e, bool selection)
			{
				// character offset for this line
				int start         = doc.Document.Text.GetLineOffset(lineIndex);
				// sorted offset not backwards
				int selectionBeg  = e.SelectionStart < e.SelectionEnd ? e.SelectionStart : e.SelectionEnd;
				int selectionEnd  = e.SelectionStart > e.SelectionEnd ? e.SelectionStart : e.SelectionEnd;

				// selection offset relative to the line
				selectionBeg -= start;
				selectionEnd -= start;

				Fragment text     = doc.Document.Text.GetLine(lineIndex);
				int      textEnd  = text.Length;

				// don't really want to print the last character of the line - crlf
				if (textEnd > 0 && text[textEnd-1] == '\n')
					textEnd--;

				List<Fragment> lines = GetVisualLines(doc.Document);
				int LineBefore       = GetLineBefore(lineStyle);
				int indent           = GetLineIndent(lineStyle);
				TextAlignment align  = GetLineAlignment(lineStyle);         

				CaseStyle caseStyle  = GetLineCase(lineStyle);

				// selection background
				if (selection && (e.SelectionBack != Color.Empty))
				{
					// Skips lines that end before the selection or start after it.
					if (selectionEnd > 0 && (selectionBeg <= textEnd))
					{
						using (Brush highlightBrush = new SolidBrush(e.SelectionBack))
						{
							int i = 0;      // character offset of visual line - start at zero for each line
							int n = 0;      // row

							// iterate over the visual lines
							foreach (Fragment fragment in lines)
							{
								// have any part of visual line selected
								if ((selectionEnd > i) && (selectionBeg < (i + fragment.Length)))
								{
									// charSel*  offset relative to the start of the visual line
									int charSelStart = i;
									// Clips the selection to this fragment's span and makes it
									// relative to the fragment start.
									if (charSelStart < selectionBeg) 
										charSelStart = selectionBeg;

									int charSelEnd = i + fragment.Length;
									if (charSelEnd > selectionEnd)
										charSelEnd = selectionEnd;

									charSelStart -= i;
									charSelEnd -= i;
						
									// column
									int col;
									switch (align)
									{
										// screen buffer units are character
										default:
										case TextAlignment.Left:
											col = indent;
											break;
										case TextAlignment.Right:
											// Right alignment ends text at column 61: a 7
											// character fragment starts at column 54; centering 10
											// characters starts at (61-10)/2 = 25.
											col = COLUMN - fragment.Length;								
											break;
										case TextAlignment.Center:
											col = (COLUMN - fragment.Length)/2;								
											break;
									}

									PointF p1 = GridToInches(YOffset + LineBefore + n, col + charSelStart);
									PointF p2 = GridToInches(YOffset + LineBefore + n, col + charSelEnd);
									SizeF extent = ToInches(doc.GetFontSize());

									// The highlight is shifted 3 pixels right and sized to the
									// font cell height.
									SizeF offset = ToInches(new Size(3, 0));
									e.Graphics.FillRectangle(highlightBrush, p1.X + offset.Width, p1.Y, p2.X - p1.X, extent.Height);
								}

								i += fragment.Length;
								n++;
							}
						}
					}
				}

				if (!selection)
				{
					{
						// Shared across all fragments, so FirstUpper capitalizes only the first
						// text character of the logical line.
						bool firstChar = true;
						Font font      = doc.GetFont();

						for (int i = 0; i < lines.Count; i++)
						{
							Fragment fragment = lines[i];

							int yOffset = YOffset + LineBefore + i;


							int col;
							switch (align)
							{
								// screen buffer units are character
								default:
								case TextAlignment.Left:
									col = indent;
									break;
								case TextAlignment.Right:
									col = COLUMN - fragment.Length;								
									break;
								case TextAlignment.Center:
									col = (COLUMN - fragment.Length)/2;								
									break;
							}

							// Parentheticals get "(" one column before the first row and ")" just
							// after the last row's text.
							if (lineStyle == SWStyle.Parenthetical)
							{
								if (i == 0)
								{
									PointF loc = GridToInches(yOffset, col - 1);
									e.Graphics.DrawString("(", font, Brushes.Black, loc);
								}
								if (i == lines.Count - 1)
								{
									PointF loc = GridToInches(yOffset, col + fragment.Length);
									e.Graphics.DrawString(")", font, Brushes.Black, loc);
								}
							}


							for (int j = 0; j < fragment.Length; j++)
							{
								char ch = fragment[j];
								// Spaces and tabs are skipped; they still take up their grid
								// column.
								if (ch == ' ' || ch == '\t') continue;

								switch (caseStyle)
								{
									case CaseStyle.UPPER:
										ch = Char.ToUpper(ch);
										break;
									case CaseStyle.FirstUpper:
										if (firstChar && GetSimpleCat(ch) == SimpleCat.Text)
										{
											ch = Char.ToUpper(ch);
											firstChar = false;
										}
										break;
									case CaseStyle.asTyped:
										break;
								}

								// Each character is drawn at its own grid cell, so spacing follows
								// the grid and not the font's advance widths.
								PointF loc = GridToInches(yOffset, col + j);

								e.Graphics.DrawString(new string(ch,1), font, Brushes.Black, loc);
							}
						}

						// Pages this line spans; page-break annotations are decided per page.
						int startPage = GetPage(this.YOffset);
						int endPage = GetPage(this.YOffset + this.Height - 1);

						for (int page = startPage; page <= endPage; page++)
						{
							// Cont'd applies when the line continues from an earlier page, or when
							// it starts exactly at a page top after a line of the same style. More
							// mirrors this at the bottom.
							bool ContText = page > startPage || (lineIndex > 0 && doc.lines[lineIndex - 1].lineStyle == this.lineStyle &&
								(this.YOffset % ROW) == 0);
							bool MoreText = page < endPage || (lineIndex < doc.lines.Count - 1 && doc.lines[lineIndex + 1].lineStyle ==
								this.lineStyle && (this.YOffset + this.Height) % ROW == 0);
							string EndText = "(MORE)";
							string ToontText = "(cont'd)";

							if (doc.DocumentMap == null)
							{
								ContText = false;
								MoreText = false;
							}
							else
							{
								ContText = ContText && doc.DocumentMap.IsSwDialogueTONPage;
								MoreText = MoreText && doc.DocumentMap.IsSwDialogueBOPage;
								EndText = doc.DocumentMap.SwDialogueBOPageText ?? "";
								ToontText = doc.DocumentMap.SwDialogueTONPageText ?? "";
							}

							switch(lineStyle)
							{
								case SWStyle.Dialogue:
									if (MoreText)
									{
										// X = 1.5 + 21*5.5/61 ≈ 3.39 inches, the character-name
										// column; Y is the row just below the text area.
										PointF loc = new PointF(3.3934426F, page * 11 + 9.75F);
										e.Graphics.DrawString(EndText, doc.GetFont(), Brushes.Black, loc);
									}

									if (ContText)
									{
										// One row above the page's top margin.
										PointF loc = new PointF(3.3934426F, page * 11 + 1.25F - 8.5F / ROW);

										string name = "";
										int j = lineIndex;
										// Walks back over Dialogue and Parenthetical lines to the
										// speaker's CharacterName line; any other style ends the
										// search with no name.
										while (j-- > 0)
										{
											if (doc.lines[j].lineStyle == SWStyle.CharacterName)
											{
												name = doc.Document.Text.GetLine(doc.lines[j].lineIndex).ToString().Trim();
												break;
											}
											if (doc.lines[j].lineStyle != SWStyle.Dialogue && doc.lines[j].lineStyle != SWStyle.Parenthetical)
												break;
										}
										if (doc.DocumentMap.IsSwDialogueAutoChar)
											name = name + " " + ToontText;
										else
											name = ToontText;

										e.Graphics.DrawString(name, doc.GetFont(), Brushes.Black, loc);
									}
									break;
							}
						}
					}
				}
			}
			#endregion
			#region Location

			/// <summary>
			/// Pixel form of GetGridLocation.
			/// </summary>
			public Point GetLocation(SWDocUI doc, int offset, out int lineStart, out int len)
			{
				return GridToPixels(GetGridLocation(doc, offset, out lineStart, out len));
			}
			/// <summary>
			/// Grid cell of a character offset, plus the document start and length of its visual
			/// row. An offset that equals a row's length maps to the start of the next row.
			/// </summary>
			public Point GetGridLocation(SWDocUI doc, int offset, out int lineStart, out int len)
			{
				List<Fragment> list = GetVisualLines(doc.Document);
				int LineBefore      = GetLineBefore(lineStyle);
				int indent          = GetLineIndent(lineStyle);
				TextAlignment align = GetLineAlignment(lineStyle);

				lineStart = doc.Document.Text.GetLineOffset(lineIndex);
				int j = offset - lineStart;
				int i = 0;

				// The last fragment is never skipped, so offsets past the text land on the last
				// row.
				for (i = 0; i < list.Count - 1; i++)
				{
					if (j < list[i].Length)
						break;

					j -= list[i].Length;
					lineStart += list[i].Length;
				}
				len = list[i].Length;
				// Every row but the last reports one less than its length.
				if (i < list.Count - 1 && len > 0)
				    len--;

				int col;

				Fragment fragment = list[i];

				switch (align)
				{
					// screen buffer units are character
					default:
					case TextAlignment.Left:
						col = indent;
						break;
					case TextAlignment.Right:
						col = COLUMN - fragment.Length;								
						break;
					case TextAlignment.Center:
						col = (COLUMN - fragment.Length)/2;								
						break;
				}

				return new Point(col + j, YOffset + LineBefore + i);
			}
			#endregion
			#region HitTest

			/// <summary>
			/// Grid cell to document offset: the row picks a fragment, clamped to those present,
			/// and the column is clamped to [0, fragment length] from the row's start column.
			/// </summary>
			public int HitTest(SWDocUI doc, Point gridLoc)
			{
				List<Fragment> list = GetVisualLines(doc.Document);

				int LineBefore = GetLineBefore(lineStyle);
				int indent     = GetLineIndent(lineStyle);
				TextAlignment align = GetLineAlignment(lineStyle);

				// Rows in the blank gap above the text clamp to the first visual row.
				int i = gridLoc.Y - YOffset - LineBefore;

				if (i < 0)
					i = 0;

				int j;

				if (i >= list.Count)
					i = list.Count - 1;


				int start = doc.Document.Text.GetLineOffset(lineIndex);

				for (j = 0; j < i; j++)
					start += list[j].Length;



				int col;

				Fragment fragment = list[i];

				switch (align)
				{
					// screen buffer units are character
					default:
					case TextAlignment.Left:
						col = indent;
						break;
					case TextAlignment.Right:
						col = COLUMN - fragment.Length;								
						break;
					case TextAlignment.Center:
						col = (COLUMN - fragment.Length)/2;								
						break;
				}

				j = gridLoc.X - col;
				if (j < 0)
					j = 0;
				if (j > list[i].Length)
					j = list[i].Length;

				return start + j;
			}
			#endregion
		}

		/// <summary>
		/// One entry per document line, in document order, with YOffset rising; it is null while no
		/// document is set.
		/// </summary>
		List<LineInfo> lines;

		/// <summary>
		/// Builds entries for lineCount lines starting at lineStart, with YOffset left at 0 for
		/// UpdateYOffsets to fill.
		/// </summary>
		public static List<LineInfo> GetLinesInfo(Document doc, int lineStart, int lineCount)
		{
			List<LineInfo> lines = new List<LineInfo>();

			for (int i = 0; i < lineCount; i++)
			{
				LineInfo info = new LineInfo();

				info.Set(doc, lineStart + i);
				lines.Add(info);
			}

			return lines;
		}
		#endregion

		/// <summary>
		/// Frees the cached font; a later GetFont call creates it again.
		/// </summary>
		public void Dispose()
		{
			if (font != null)
			{
				font.Dispose();
				font = null;
			}
		}
	}
}
