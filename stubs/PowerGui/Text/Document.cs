// Stand-in for PowerGui.Text (not served by any registry): a rich text document. It holds the text
// with a style table for every character and one for every line, replaces and removes ranges,
// applies and changes styles over ranges, and raises DocumentChanged after each change. A document
// with an undo source registers each change, with what it sets off, as one step on the source's manager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MineTro.Utils;

namespace PowerGui.Text
{
	public delegate ReadonlyHashtable StyleChanger(ReadonlyHashtable style);

	public class Document
	{
		readonly StringBuilder _text = new StringBuilder();
		readonly List<ReadonlyHashtable> _charStyles = new List<ReadonlyHashtable>();
		readonly List<ReadonlyHashtable> _lineStyles = new List<ReadonlyHashtable> { ReadonlyHashtable.Empty };
		ReadonlyHashtable _typingStyle = ReadonlyHashtable.Empty;

		public Document()
		{
			Text = new TextBuffer(_text);
			TextStyle = new AttributedRange(_charStyles, () => _typingStyle);
			LineStyle = new AttributedRange(_lineStyles, () => ReadonlyHashtable.Empty);
		}

		public Document(string text) : this()
		{
			Insert(0, text, null);
		}

		public event EventHandler<DocumentEventArgs> DocumentChanged;

		public MineTro.Utils.IUndoSource UndoSource { get; set; }

		public TextBuffer Text { get; private set; }

		/// <summary>Character styles, one run per stretch of equally styled characters.</summary>
		public AttributedRange TextStyle { get; private set; }

		/// <summary>Paragraph styles, one run per stretch of equally styled lines.</summary>
		public AttributedRange LineStyle { get; private set; }

		public int Length
		{
			get { return _text.Length; }
		}

		public int LineCount
		{
			get { return _lineStyles.Count; }
		}

		public override string ToString()
		{
			return _text.ToString();
		}

		public void Append(string text)
		{
			Replace(Length, 0, text);
		}

		public void Append(Document doc)
		{
			Replace(Length, 0, doc);
		}

		public void Remove(int start, int length)
		{
			Replace(start, length, (string)null);
		}

		public void Replace(int start, int length, string text)
		{
			using (RecordUndo())
			{
				int line = Text.GetLineOfOffset(start), lineEndBefore = line + LineBreaks(start, length);
				RemoveCore(start, length);
				Insert(start, text, null);
				OnDocumentChanged(line, lineEndBefore, line + Count(text));
			}
		}

		public void Replace(int start, int length, Document doc)
		{
			if (doc == null)
			{
				Replace(start, length, (string)null);
				return;
			}
			if (doc == this)
				doc = Copy();
			using (RecordUndo())
			{
				int line = Text.GetLineOfOffset(start), lineEndBefore = line + LineBreaks(start, length);
				RemoveCore(start, length);
				Insert(start, doc.ToString(), doc);
				OnDocumentChanged(line, lineEndBefore, line + Count(doc.ToString()));
			}
		}

		public void ApplyTextStyles(int start, int length, Hashtable styles)
		{
			ChangeTextStyle(start, length, style => style.Merge(styles));
		}

		public void SetTextStyle(int start, int length, object key, object value)
		{
			Hashtable table = new Hashtable();
			table[key] = value;
			ApplyTextStyles(start, length, table);
		}

		public void ChangeTextStyle(int start, int length, StyleChanger changer)
		{
			using (RecordUndo())
			{
				if (length <= 0 || _charStyles.Count == 0)
					_typingStyle = changer(_typingStyle) ?? _typingStyle;
				else
					Change(_charStyles, start, Math.Min(start + length, _charStyles.Count), changer);
				TextStyle.Invalidate();
				int first = Text.GetLineOfOffset(start), last = first + LineBreaks(start, length);
				OnDocumentChanged(first, last, last);
			}
		}

		/// <summary>Merges the styles into every line that the character range touches.</summary>
		public void ApplyLineStyles(int start, int length, Hashtable styles)
		{
			int first = Text.GetLineOfOffset(start);
			int last = length > 0 ? Text.GetLineOfOffset(start + length - 1) : first;
			using (RecordUndo())
			{
				Change(_lineStyles, first, last + 1, style => style.Merge(styles));
				LineStyle.Invalidate();
				OnDocumentChanged(first, last, last);
			}
		}

		static void Change(List<ReadonlyHashtable> styles, int from, int to, StyleChanger changer)
		{
			// Equal source tables map to one result table, so runs stay whole.
			var done = new Dictionary<ReadonlyHashtable, ReadonlyHashtable>();
			for (int i = Math.Max(0, from); i < to && i < styles.Count; i++)
			{
				ReadonlyHashtable result;
				if (!done.TryGetValue(styles[i], out result))
					done[styles[i]] = result = changer(styles[i]) ?? styles[i];
				styles[i] = result;
			}
		}

		/// <summary>The key under which a character's style holds the graphic that stands for it.</summary>
		static readonly object GraphicKey = new object();

		/// <summary>Makes the character at offset (an object replacement character) stand for graphic.</summary>
		public void SetGraphic(int offset, object graphic)
		{
			ChangeTextStyle(offset, 1, style => style.Merge(new Hashtable { { GraphicKey, graphic } }));
		}

		/// <summary>The graphics in the text, in order, with where each stands.</summary>
		public List<RangedObject.InnerObject> Graphics
		{
			get
			{
				var graphics = new List<RangedObject.InnerObject>();
				for (int i = 0; i < _charStyles.Count; i++)
					if (_charStyles[i][GraphicKey] != null && _text[i] == '\uFFFC')
						graphics.Add(new RangedObject.InnerObject(i, _charStyles[i][GraphicKey]));
				return graphics;
			}
		}

		/// <summary>A copy of the text from start on, with its styles.</summary>
		public Document Subdocument(int start)
		{
			return Subdocument(start, Length - start);
		}

		public Document Subdocument(int start, int length)
		{
			Document copy = Copy();
			copy.RemoveCore(start + length, Length - start - length);
			copy.RemoveCore(0, start);
			return copy;
		}

		/// <summary>Opens one step on the undo source's manager that brings back the text and styles as they stand.</summary>
		IDisposable RecordUndo()
		{
			UndoManagerGroup group = UndoManager.BeginGroup(UndoSource);
			if (group != null)
			{
				Document before = Copy();
				UndoManager.Add(UndoSource, () => Replace(0, Length, before));
			}
			return group;
		}

		Document Copy()
		{
			Document copy = new Document();
			copy.Insert(0, ToString(), this);
			return copy;
		}

		void RemoveCore(int start, int length)
		{
			start = Math.Max(0, Math.Min(start, _text.Length));
			length = Math.Max(0, Math.Min(length, _text.Length - start));
			if (length == 0)
				return;
			int line = Text.GetLineOfOffset(start);
			int lineBreaks = 0;
			for (int i = start; i < start + length; i++)
				if (_text[i] == '\n')
					lineBreaks++;
			if (start == 0 && length == _text.Length)
				_typingStyle = _charStyles[0];
			_text.Remove(start, length);
			_charStyles.RemoveRange(start, length);
			// a line whose break is removed joins the next one, which keeps its own style
			_lineStyles.RemoveRange(line, lineBreaks);
			TextStyle.Invalidate();
			LineStyle.Invalidate();
		}

		void Insert(int start, string text, Document source)
		{
			if (string.IsNullOrEmpty(text))
				return;
			start = Math.Max(0, Math.Min(start, _text.Length));
			int line = Text.GetLineOfOffset(start);
			bool atLineStart = start == 0 || _text[start - 1] == '\n';
			// Plain text takes the style of the character before it, or the typing style.
			ReadonlyHashtable style = start > 0 ? _charStyles[start - 1] : (_charStyles.Count > 0 ? _charStyles[0] : _typingStyle);
			if (style.Contains(GraphicKey))
			{
				// typed text does not take the graphic of the character before it
				Hashtable plain = style.ToHashtable();
				plain.Remove(GraphicKey);
				style = new ReadonlyHashtable(plain);
			}
			_text.Insert(start, text);
			if (source != null)
				_charStyles.InsertRange(start, source._charStyles);
			else
				_charStyles.InsertRange(start, System.Linq.Enumerable.Repeat(style, text.Length));
			int sourceLine = 0;
			if (source != null && atLineStart)
				_lineStyles[line] = source._lineStyles[0];
			foreach (char c in text)
			{
				if (c != '\n')
					continue;
				sourceLine++;
				_lineStyles.Insert(line + sourceLine, source != null ? source._lineStyles[sourceLine] : _lineStyles[line]);
			}
			TextStyle.Invalidate();
			LineStyle.Invalidate();
		}

		/// <summary>The line breaks in a range of the text.</summary>
		int LineBreaks(int start, int length)
		{
			start = Math.Max(0, Math.Min(start, _text.Length));
			length = Math.Max(0, Math.Min(length, _text.Length - start));
			return Count(_text.ToString(start, length));
		}

		static int Count(string text)
		{
			int breaks = 0;
			if (text != null)
				foreach (char c in text)
					if (c == '\n')
						breaks++;
			return breaks;
		}

		protected virtual void OnDocumentChanged(int lineStart, int lineEndBefore, int lineEndAfter)
		{
			if (DocumentChanged != null)
				DocumentChanged(this, new DocumentEventArgs(this, lineStart, lineEndBefore, lineEndAfter));
		}
	}
}
