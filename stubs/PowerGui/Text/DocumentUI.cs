// Stand-in for PowerGui.Text (not served by any registry): lays a document out in lines with
// System.Drawing, measures it (unwrapped, or wrapped at LineWidth), paints it with its selection, and
// finds the offset at a point and the box of an offset for a text view.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace PowerGui.Text
{
	public class DocumentUI : IDocumentUI
	{
		readonly ThreadedGraphicSource _graphicSource;
		readonly IFontCacheSource _fontCacheSource;
		Document _document;

		public DocumentUI(ThreadedGraphicSource graphicSource, object wysiwygUI, IFontCacheSource fontCacheSource)
		{
			_graphicSource = graphicSource;
			_fontCacheSource = fontCacheSource;
			WysiwygUI = wysiwygUI;
		}

		/// <summary>Lays out with its own font cache.</summary>
		public DocumentUI(ThreadedGraphicSource graphicSource)
			: this(graphicSource, null, new OwnFontCache())
		{
		}

		class OwnFontCache : IFontCacheSource
		{
			readonly FontCache _fontCache = new FontCache();

			public FontCache FontCache
			{
				get { return _fontCache; }
			}
		}

		/// <summary>A source that measures with the graphics that will be painted on.</summary>
		public static ThreadedGraphicSource GetSource(Graphics graphics)
		{
			return new ThreadedGraphicSource(graphics);
		}

		/// <summary>A source that measures as the control paints.</summary>
		public static ThreadedGraphicSource GetSource(System.Windows.Forms.Control control)
		{
			return new ThreadedGraphicSource(control.CreateGraphics());
		}

		public event EventHandler<DocumentEventArgs> DocumentChanged;

		public Document Document
		{
			get { return _document; }
			set
			{
				if (_document != null)
					_document.DocumentChanged -= OnDocumentChanged;
				_document = value;
				if (_document != null)
					_document.DocumentChanged += OnDocumentChanged;
			}
		}

		public object WysiwygUI { get; private set; }

		/// <summary>The wrap width; zero or less means no wrapping.</summary>
		public float LineWidth { get; set; }

		public GraphicsPath CurvePath { get; set; }

		public float CurveOffset { get; set; }

		public TextPosition TextPosition { get; set; }

		public DrawCache DrawCache { get; set; }

		public SizeF DocumentPreferredSize
		{
			get { return Flow(_graphicSource.Graphics, 0, null); }
		}

		public SizeF DocumentSize
		{
			get { return Flow(_graphicSource.Graphics, LineWidth, null); }
		}

		public float DocumentHeight
		{
			get { return DocumentSize.Height; }
		}

		/// <summary>Paints the document; with WholeLine, only the rows that fit whole in the
		/// rectangle. Returns where painting stopped: the top of the first row below the rectangle
		/// that was left out, else the document's height.</summary>
		public float Paint(PaintUIEventArg e)
		{
			TextRenderingHint hint = e.Graphics.TextRenderingHint;
			if (e.FontQuality == FontQuality.AntiAliased)
				e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
			PaintSelection(e);
			float stop;
			SizeF size = Flow(e.Graphics, LineWidth, e, out stop);
			e.Graphics.TextRenderingHint = hint;
			return stop < 0 ? size.Height : stop;
		}

		public void Dispose()
		{
			Document = null;
		}

		EventHandler<DocumentUIEventArgs> _layoutChanged;

		event EventHandler<DocumentUIEventArgs> IDocumentUI.DocumentChanged
		{
			add { _layoutChanged += value; }
			remove { _layoutChanged -= value; }
		}

		void OnDocumentChanged(object sender, DocumentEventArgs e)
		{
			if (DocumentChanged != null)
				DocumentChanged(this, e);
			if (_layoutChanged != null)
				_layoutChanged(this, new DocumentUIEventArgs(e, new RectangleF(PointF.Empty, DocumentSize)));
		}

		#region offsets and boxes

		/// <summary>The box of every character and, last, of the end of the text, in layout order.</summary>
		List<RectangleF> CharBoxes(Graphics g)
		{
			var boxes = new List<RectangleF>();
			if (_document == null)
				return boxes;
			FontCache fonts = _fontCacheSource.FontCache;
			string text = _document.ToString();
			float y = 0;
			int lineStart = 0;
			for (int line = 0; line < _document.LineCount; line++)
			{
				int lineEnd = text.IndexOf('\n', lineStart);
				if (lineEnd < 0)
					lineEnd = text.Length;
				float indent = Indent(line, LineStyleFlag.FirstLineIndent), x = indent;
				float rowHeight = fonts.GetFont(Style(lineStart)).GetHeight(g);
				int rowStart = boxes.Count;
				for (int pos = lineStart, end; pos < lineEnd; pos = end)
				{
					end = WordEnd(text, pos, lineEnd);
					Font font = fonts.GetFont(Style(pos));
					string word = text.Substring(pos, end - pos);
					float wordWidth = g.MeasureString(word, font, PointF.Empty, Format).Width;
					if (LineWidth > 0 && x + wordWidth > LineWidth && x > indent)
					{
						SetRow(boxes, rowStart, rowHeight);
						y += rowHeight;
						x = indent = Indent(line, LineStyleFlag.LineIndent);
						rowStart = boxes.Count;
					}
					float before = 0;
					for (int i = 1; i <= word.Length; i++)
					{
						float after = g.MeasureString(word.Substring(0, i), font, PointF.Empty, Format).Width;
						boxes.Add(new RectangleF(x + before, y, after - before, 0));
						before = after;
					}
					x += wordWidth;
					rowHeight = Math.Max(rowHeight, font.GetHeight(g));
				}
				boxes.Add(new RectangleF(x, y, 0, 0));
				SetRow(boxes, rowStart, rowHeight);
				y += rowHeight;
				lineStart = lineEnd + 1;
			}
			return boxes;
		}

		/// <summary>The end of the word at pos with its trailing blanks, inside one style run and the line.</summary>
		int WordEnd(string text, int pos, int lineEnd)
		{
			int end = pos;
			while (end < lineEnd && !char.IsWhiteSpace(text[end]) && ReferenceEquals(Style(end), Style(pos)))
				end++;
			while (end < lineEnd && char.IsWhiteSpace(text[end]) && ReferenceEquals(Style(end), Style(pos)))
				end++;
			return end == pos ? end + 1 : end;
		}

		static void SetRow(List<RectangleF> boxes, int from, float height)
		{
			for (int i = from; i < boxes.Count; i++)
				boxes[i] = new RectangleF(boxes[i].X, boxes[i].Y, boxes[i].Width, height);
		}

		public int HitTest(PointF location)
		{
			List<RectangleF> boxes = CharBoxes(_graphicSource.Graphics);
			if (boxes.Count == 0)
				return 0;
			float row = boxes[boxes.Count - 1].Y;
			foreach (RectangleF box in boxes)
				if (location.Y < box.Bottom)
				{
					row = box.Y;
					break;
				}
			int last = 0;
			for (int i = 0; i < boxes.Count; i++)
				if (boxes[i].Y == row)
				{
					if (location.X < boxes[i].X + boxes[i].Width / 2)
						return i;
					last = i;
				}
			return last;
		}

		public void GetNextChar(int offset, out RectangleF tightBounds, out RectangleF lineBounds)
		{
			List<RectangleF> boxes = CharBoxes(_graphicSource.Graphics);
			lineBounds = boxes.Count == 0 ? RectangleF.Empty : boxes[Math.Max(0, Math.Min(offset, boxes.Count - 1))];
			tightBounds = lineBounds;
		}

		public int NextOffset(int offset, bool forward, ScriptMove move)
		{
			int length = _document == null ? 0 : _document.Length;
			int step = forward ? 1 : -1;
			int next = Math.Max(0, Math.Min(length, offset + step));
			if (move == ScriptMove.Word)
			{
				string text = _document.ToString();
				// over the blanks, then to the end of the word
				while (next > 0 && next < length && char.IsWhiteSpace(text[forward ? next - 1 : next]))
					next += step;
				while (next > 0 && next < length && !char.IsWhiteSpace(text[forward ? next : next - 1]))
					next += step;
			}
			return next;
		}

		public int LineUp(int offset)
		{
			RectangleF tight, line;
			GetNextChar(offset, out tight, out line);
			return line.Y <= 0 ? 0 : HitTest(new PointF(line.X, line.Y - line.Height / 2));
		}

		void PaintSelection(PaintUIEventArg e)
		{
			int from = Math.Min(e.SelectionStart, e.SelectionEnd), to = Math.Max(e.SelectionStart, e.SelectionEnd);
			if (from == to)
				return;
			List<RectangleF> boxes = CharBoxes(e.Graphics);
			using (Brush back = new SolidBrush(e.SelectionBack.IsEmpty ? SystemColors.Highlight : e.SelectionBack))
				for (int i = from; i < to && i < boxes.Count; i++)
					e.Graphics.FillRectangle(back, boxes[i]);
		}

		#endregion

		static readonly StringFormat Format = CreateFormat();

		static StringFormat CreateFormat()
		{
			StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone();
			format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
			return format;
		}

		/// <summary>Places the text word by word, line by line, wrapping at width when it is above
		/// zero; paints the rows when paint is set, and returns the size taken.</summary>
		SizeF Flow(Graphics g, float width, PaintUIEventArg paint)
		{
			float stop;
			return Flow(g, width, paint, out stop);
		}

		SizeF Flow(Graphics g, float width, PaintUIEventArg paint, out float stop)
		{
			stop = -1;
			if (_document == null)
				return SizeF.Empty;
			RectangleF area = paint != null && paint.WholeLine ? paint.Rectangle : RectangleF.Empty;
			var row = new List<KeyValuePair<PointF, int>>();
			var words = new List<string>();
			float y = 0, rowHeight = 0, stopAt = -1;
			// paints the row just placed when it shows: wholly inside the area (the first row of the
			// area even when it is higher), or anywhere without WholeLine
			Action endRow = () =>
			{
				bool shows = area.IsEmpty || (y >= area.Top && (y + rowHeight <= area.Bottom || y == area.Top));
				if (!area.IsEmpty && !shows && y >= area.Top && stopAt < 0)
					stopAt = y;
				for (int i = 0; i < row.Count && paint != null && shows; i++)
				{
					ReadonlyHashtable style = Style(row[i].Value);
					paint.Graphics.DrawString(words[i], _fontCacheSource.FontCache.GetFont(style), Brushes(style), row[i].Key, Format);
				}
				row.Clear();
				words.Clear();
			};
			FontCache fonts = _fontCacheSource.FontCache;
			string text = _document.ToString();
			float maxWidth = 0;
			int lineStart = 0;
			for (int line = 0; line < _document.LineCount; line++)
			{
				int lineEnd = text.IndexOf('\n', lineStart);
				if (lineEnd < 0)
					lineEnd = text.Length;
				float indent = Indent(line, LineStyleFlag.FirstLineIndent);
				float x = indent;
				rowHeight = 0;
				if (lineEnd == lineStart)
					rowHeight = fonts.GetFont(Style(lineStart)).GetHeight(g);
				int pos = lineStart;
				while (pos < lineEnd)
				{
					int end = WordEnd(text, pos, lineEnd);
					Font font = fonts.GetFont(Style(pos));
					string word = text.Substring(pos, end - pos);
					float wordWidth = g.MeasureString(word, font, PointF.Empty, Format).Width;
					if (width > 0 && x + wordWidth > width && x > indent)
					{
						endRow();
						y += rowHeight;
						x = indent = Indent(line, LineStyleFlag.LineIndent);
						rowHeight = 0;
					}
					row.Add(new KeyValuePair<PointF, int>(new PointF(x, y), pos));
					words.Add(word);
					x += wordWidth;
					rowHeight = Math.Max(rowHeight, font.GetHeight(g));
					maxWidth = Math.Max(maxWidth, x);
					pos = end;
				}
				endRow();
				y += rowHeight;
				lineStart = lineEnd + 1;
			}
			stop = stopAt;
			return new SizeF(maxWidth, y);
		}

		ReadonlyHashtable Style(int position)
		{
			if (_document.Length == 0)
				return ReadonlyHashtable.Empty;
			var item = FindRun(Math.Min(position, _document.Length - 1));
			return item.Attributes;
		}

		AttributedRange.AttributedItem FindRun(int position)
		{
			AttributedRange runs = _document.TextStyle;
			for (int i = 0; i < runs.Count; i++)
				if (position < runs[i].NextLocation)
					return runs[i];
			return runs[runs.Count - 1];
		}

		float Indent(int line, LineStyleFlag key)
		{
			object value = _document.LineStyle.GetAttribute(line, key);
			return value is int ? (int)value : 0;
		}

		static Brush Brushes(ReadonlyHashtable style)
		{
			object color = style[StyleFlag.ForegroundColor];
			return color is Color && !((Color)color).IsEmpty ? new SolidBrush((Color)color) : System.Drawing.Brushes.Black;
		}
	}
}
