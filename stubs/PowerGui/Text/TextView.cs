// Stand-in for PowerGui.Text (not served by any registry): a scroll view that edits a document
// through its document UI, which lays the document out, paints it and finds offsets at points.
// It keeps a caret and a selection, types and deletes text, moves with the arrow keys (by word with
// Ctrl, selecting with Shift), selects with the mouse, and undoes and redoes each edit.
using System;
using System.Drawing;
using System.Windows.Forms;
using MineTro.Utils;
using PowerGui.Controls;

namespace PowerGui.Text
{
	public class TextView : ScrollView
	{
		Document _document;
		IDocumentUI _documentUI;
		int _anchor, _caret, _editing, _replacedTo = -1;
		bool _caretVisible;
		readonly UndoManager _undoManager = new UndoManager();

		public TextView()
		{
			Cursor = Cursors.IBeam;
			HighlightColor = SystemColors.Highlight;
		}

		public event EventHandler SelectionChanged;

		public event EventHandler<DocumentEventArgs> DocumentContentChanged;

		/// <summary>Lays out and paints the document; set by the kind of view.</summary>
		protected IDocumentUI DocumentUI
		{
			get { return _documentUI; }
			set
			{
				if (_documentUI != null)
					_documentUI.DocumentChanged -= HDocumentUIChanged;
				_documentUI = value;
				if (_documentUI != null)
				{
					_documentUI.Document = _document;
					_documentUI.DocumentChanged += HDocumentUIChanged;
				}
				UpdateSize();
			}
		}

		public virtual Document Document
		{
			get { return _document; }
			set
			{
				if (_document != null)
					_document.DocumentChanged -= HDocumentChanged;
				_document = value;
				if (_document != null)
					_document.DocumentChanged += HDocumentChanged;
				if (_documentUI != null)
					_documentUI.Document = value;
				_undoManager.Clear();
				_anchor = _caret = 0;
				UpdateSize();
				Invalidate();
				OnSelectionChanged(EventArgs.Empty);
			}
		}

		public override string Text
		{
			get { return _document == null ? "" : _document.ToString(); }
			set
			{
				if (_document == null)
					return;
				Select(0, _document.Length);
				ReplaceSelection(value);
			}
		}

		/// <summary>Shows the caret; the view shows it while it has the focus.</summary>
		public bool CaretVisible
		{
			get { return _caretVisible; }
			set { _caretVisible = value; Invalidate(); }
		}

		/// <summary>Paints the document's area, unless empty.</summary>
		public Color ClientBackColor { get; set; }

		/// <summary>The back colour of the selection.</summary>
		public Color HighlightColor { get; set; }

		public virtual float LineWidth
		{
			get { return _documentUI == null ? 0 : _documentUI.LineWidth; }
			set
			{
				if (_documentUI != null)
					_documentUI.LineWidth = value;
			}
		}

		public int SelectionStart
		{
			get { return Math.Min(_anchor, _caret); }
		}

		public int SelectionLength
		{
			get { return Math.Abs(_caret - _anchor); }
		}

		/// <summary>Where the caret stands: the moving end of the selection.</summary>
		public int CaretOffset
		{
			get { return _caret; }
		}

		public void Select(int start, int length)
		{
			SetSelection(start, start + length);
		}

		public void ReplaceSelection(string text)
		{
			Edit(delegate
			{
				int start = SelectionStart;
				// the caret stands after the new text by the time the change is announced
				_replacedTo = start + (text ?? "").Length;
				try
				{
					_document.Replace(start, SelectionLength, text);
				}
				finally
				{
					_replacedTo = -1;
				}
			});
		}

		/// <summary>Runs a change of the document as one step to undo.</summary>
		protected void Edit(Action change)
		{
			if (_editing++ == 0)
				RecordUndo();
			try
			{
				change();
			}
			finally
			{
				_editing--;
			}
		}

		void RecordUndo()
		{
			Document before = Copy(_document);
			int caret = _caret;
			_undoManager.Add(() =>
			{
				RecordUndo();
				_document.Replace(0, _document.Length, before);
				Select(Math.Min(caret, _document.Length), 0);
			});
		}

		static Document Copy(Document document)
		{
			Document copy = new Document();
			copy.Append(document);
			return copy;
		}

		public void Undo()
		{
			_undoManager.Undo();
		}

		public void Redo()
		{
			_undoManager.Redo();
		}

		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}

		protected virtual void OnDocumentContentChanged(DocumentEventArgs e)
		{
			if (DocumentContentChanged != null)
				DocumentContentChanged(this, e);
			OnTextChanged(EventArgs.Empty);
		}

		void HDocumentChanged(object sender, DocumentEventArgs e)
		{
			if (_replacedTo >= 0)
				SetSelection(_replacedTo, _replacedTo);
			else
				SetSelection(_anchor, _caret);
			OnDocumentContentChanged(e);
		}

		void HDocumentUIChanged(object sender, DocumentUIEventArgs e)
		{
			UpdateSize();
			Invalidate(ToControl(e.InvalidRectangle));
		}

		void UpdateSize()
		{
			if (_documentUI != null && _document != null)
				AutoScrollMinSize = Size.Ceiling(_documentUI.DocumentSize);
		}

		void SetSelection(int anchor, int caret)
		{
			int length = _document == null ? 0 : _document.Length;
			anchor = Math.Max(0, Math.Min(anchor, length));
			caret = Math.Max(0, Math.Min(caret, length));
			bool changed = anchor != _anchor || caret != _caret;
			_anchor = anchor;
			_caret = caret;
			Invalidate();
			if (changed)
				OnSelectionChanged(EventArgs.Empty);
		}

		/// <summary>The bounds of the caret's line at the caret, in page units.</summary>
		public RectangleF CaretBounds
		{
			get
			{
				RectangleF tight, line;
				_documentUI.GetNextChar(_caret, out tight, out line);
				return new RectangleF(line.X, line.Y, 1, line.Height);
			}
		}

		#region keys and mouse

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
				case Keys.Tab:
				case Keys.Enter:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (_document == null || _documentUI == null)
				return;
			int to = -1;
			ScriptMove step = e.Control ? ScriptMove.Word : ScriptMove.Character;
			switch (e.KeyCode)
			{
				case Keys.Left: to = SelectionLength > 0 && !e.Shift ? SelectionStart : _documentUI.NextOffset(_caret, false, step); break;
				case Keys.Right: to = SelectionLength > 0 && !e.Shift ? SelectionStart + SelectionLength : _documentUI.NextOffset(_caret, true, step); break;
				case Keys.Up: to = _documentUI.LineUp(_caret); break;
				case Keys.Down:
					RectangleF caret = CaretBounds;
					to = _documentUI.HitTest(new PointF(caret.X, caret.Bottom + caret.Height / 2));
					break;
				case Keys.Home: to = _document.Text.GetLineOffset(_document.Text.GetLineIndex(_caret)); break;
				case Keys.End:
					int line = _document.Text.GetLineIndex(_caret);
					to = line + 1 < _document.LineCount ? _document.Text.GetLineOffset(line + 1) - 1 : _document.Length;
					break;
				case Keys.Back:
					if (SelectionLength == 0)
						SetSelection(_documentUI.NextOffset(_caret, false, step), _caret);
					ReplaceSelection("");
					break;
				case Keys.Delete:
					if (SelectionLength == 0)
						SetSelection(_caret, _documentUI.NextOffset(_caret, true, step));
					ReplaceSelection("");
					break;
				case Keys.Enter:
					ReplaceSelection("\n");
					break;
				case Keys.Z:
					if (e.Control)
						Undo();
					break;
				case Keys.Y:
					if (e.Control)
						Redo();
					break;
				default:
					base.OnKeyDown(e);
					return;
			}
			if (to >= 0)
				SetSelection(e.Shift ? _anchor : to, to);
			if (_documentUI != null)
				ScrollToVisible(CaretBounds);
			e.Handled = true;
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (_document != null && !char.IsControl(e.KeyChar))
			{
				ReplaceSelection(e.KeyChar.ToString());
				e.Handled = true;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button == MouseButtons.Left && _documentUI != null && _document != null)
			{
				int offset = _documentUI.HitTest(ToClient(e.Location));
				SetSelection((ModifierKeys & Keys.Shift) != 0 ? _anchor : offset, offset);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button == MouseButtons.Left && !IsMouseScroll && _documentUI != null && _document != null)
				SetSelection(_anchor, _documentUI.HitTest(ToClient(e.Location)));
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			CaretVisible = true;
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			CaretVisible = false;
		}

		#endregion

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(BackColor);
			if (_documentUI != null && _document != null)
			{
				e.Graphics.SetClip(DisplayRectangle);
				e.Graphics.Transform = ClientTransform();
				e.Graphics.PageUnit = PageUnit;
				RectangleF area = ToClient(Rectangle.Intersect(e.ClipRectangle, DisplayRectangle));
				if (!ClientBackColor.IsEmpty)
					using (Brush back = new SolidBrush(ClientBackColor))
						e.Graphics.FillRectangle(back, new RectangleF(PointF.Empty, _documentUI.DocumentSize));
				PaintUIEventArg paint = new PaintUIEventArg(e.Graphics, area);
				paint.SelectionStart = _anchor;
				paint.SelectionEnd = _caret;
				paint.SelectionBack = Focused ? HighlightColor : SystemColors.ControlDark;
				_documentUI.Paint(paint);
				if (_caretVisible && Focused)
					using (Pen pen = new Pen(ForeColor, 0))
					{
						RectangleF caret = CaretBounds;
						e.Graphics.DrawLine(pen, caret.X, caret.Y, caret.X, caret.Bottom);
					}
				e.Graphics.ResetTransform();
				e.Graphics.PageUnit = GraphicsUnit.Display;
				e.Graphics.ResetClip();
			}
			base.OnPaint(e);
		}

		#region styles of the selection

		// Each style reads at the start of the selection and applies to the whole selection (to what
		// is typed next when nothing is selected), as one step to undo.

		object StyleAt(object key)
		{
			return _document == null ? null : _document.TextStyle.GetAttribute(SelectionStart, key);
		}

		void ApplyStyle(object key, object value)
		{
			if (_document != null)
				Edit(() => _document.SetTextStyle(SelectionStart, SelectionLength, key, value));
		}

		void ApplyLineStyle(object key, object value)
		{
			if (_document != null)
				Edit(() => _document.ApplyLineStyles(SelectionStart, SelectionLength, new System.Collections.Hashtable { { key, value } }));
		}

		T StyleAt<T>(object key, T otherwise)
		{
			object value = StyleAt(key);
			return value is T ? (T)value : otherwise;
		}

		public bool Bold
		{
			get { return StyleAt(StyleFlag.Bold, false); }
			set { ApplyStyle(StyleFlag.Bold, value); }
		}

		public bool Italic
		{
			get { return StyleAt(StyleFlag.Italic, false); }
			set { ApplyStyle(StyleFlag.Italic, value); }
		}

		public byte Underline
		{
			get { return StyleAt(StyleFlag.Underline, (byte)0); }
			set { ApplyStyle(StyleFlag.Underline, value); }
		}

		public byte Strikeout
		{
			get { return StyleAt(StyleFlag.Strikethrough, (byte)0); }
			set { ApplyStyle(StyleFlag.Strikethrough, value); }
		}

		public float Kerning
		{
			get { return StyleAt(StyleFlag.Kerning, 0f); }
			set { ApplyStyle(StyleFlag.Kerning, value); }
		}

		public float BaseLine
		{
			get { return StyleAt(StyleFlag.Baseline, 0f); }
			set { ApplyStyle(StyleFlag.Baseline, value); }
		}

		public string FontFamily
		{
			get { return StyleAt(StyleFlag.FontFamily, new TextStyle().ActualFamily.Name); }
			set { ApplyStyle(StyleFlag.FontFamily, value); }
		}

		public float EmSize
		{
			get { return StyleAt(StyleFlag.EmSize, TextStyle.DefaultEmSize); }
			set { ApplyStyle(StyleFlag.EmSize, value); }
		}

		public Color TextColor
		{
			get { return StyleAt(StyleFlag.ForegroundColor, Color.Empty); }
			set { ApplyStyle(StyleFlag.ForegroundColor, value); }
		}

		public Color UnderlineColor
		{
			get { return StyleAt(StyleFlag.UnderlineColor, Color.Empty); }
			set { ApplyStyle(StyleFlag.UnderlineColor, value); }
		}

		public Color StrikeoutColor
		{
			get { return StyleAt(StyleFlag.StrikethroughColor, Color.Empty); }
			set { ApplyStyle(StyleFlag.StrikethroughColor, value); }
		}

		/// <summary>The address that the selected text links to, or null.</summary>
		public string Link
		{
			get { return StyleAt(StyleFlag.Link) as string; }
			set { ApplyStyle(StyleFlag.Link, value); }
		}

		/// <summary>Grows the selection by one point of font size, each character from its own size.</summary>
		public void SelectionBigger()
		{
			ChangeEmSize(1);
		}

		public void SelectionSmaller()
		{
			ChangeEmSize(-1);
		}

		void ChangeEmSize(float by)
		{
			if (_document == null)
				return;
			Edit(() => _document.ChangeTextStyle(SelectionStart, SelectionLength, style =>
			{
				TextStyle t = new TextStyle(style);
				if (t.EmSize + by < 1f)
					return style;
				t.EmSize += by;
				return style.Merge(t.ToHashtable(StyleFlag.EmSize));
			}));
		}

		/// <summary>The alignment of the selected lines, kept as the paragraph alignment of NScribe.</summary>
		public TextAlignment TextAlignment
		{
			get
			{
				object value = _document == null ? null : _document.LineStyle.GetAttribute(_document.Text.GetLineOfOffset(SelectionStart), LineStyleFlag.Alignment);
				if (value is NScribe.TextAlignment && (NScribe.TextAlignment)value == NScribe.TextAlignment.Center)
					return TextAlignment.Center;
				return value is NScribe.TextAlignment && (NScribe.TextAlignment)value == NScribe.TextAlignment.Far ? TextAlignment.Right : TextAlignment.Left;
			}
			set
			{
				ApplyLineStyle(LineStyleFlag.Alignment, value == TextAlignment.Center ? NScribe.TextAlignment.Center
					: value == TextAlignment.Right ? NScribe.TextAlignment.Far : NScribe.TextAlignment.Near);
			}
		}

		public NScribe.BidiLevel BidiLevel
		{
			get
			{
				object value = _document == null ? null : _document.LineStyle.GetAttribute(_document.Text.GetLineOfOffset(SelectionStart), LineStyleFlag.BidiLevel);
				return value is NScribe.BidiLevel ? (NScribe.BidiLevel)value : NScribe.BidiLevel.LeftToRight;
			}
			set { ApplyLineStyle(LineStyleFlag.BidiLevel, value); }
		}

		/// <summary>The selected text with its styles.</summary>
		public Document Selection()
		{
			return _document.Subdocument(SelectionStart, SelectionLength);
		}

		/// <summary>
		/// With nothing selected, selects what a link would cover: the link the caret stands in, or
		/// else the word around the caret.
		/// </summary>
		public void ExtendSelectionForLink()
		{
			if (_document == null || SelectionLength > 0)
				return;
			string text = _document.ToString(), link = Link;
			Func<int, bool> inside = i => link != null
				? Equals(_document.TextStyle.GetAttribute(i, StyleFlag.Link), link)
				: char.IsLetterOrDigit(text[i]);
			int start = _caret, end = _caret;
			while (start > 0 && inside(start - 1))
				start--;
			while (end < text.Length && inside(end))
				end++;
			SetSelection(start, end);
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && _documentUI != null)
				_documentUI.Dispose();
			base.Dispose(disposing);
		}
	}
}
