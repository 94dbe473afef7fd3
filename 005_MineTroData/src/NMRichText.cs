/*
 * Wraps a PowerGui.Text.Document to give rich-text style operations, undo routing and change
 * notification for note text. Style setters apply an attribute to the whole document range, while
 * style getters read the attribute at position 0, so a mixed-format text reports the style of its
 * first character. Edits to the document, a swap of the whole document, or edits made through the
 * layout cell's DocumentUI all raise TextChanged. A TextDocumentCell is built lazily against
 * per-thread graphics and font caches shared by all instances, and is disposed whenever the
 * document is replaced. Conversion to and from NSAttributedString lets XML serialization go
 * through the Foundation types.
 */
#region Using Directives

using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Text;
using System.Threading;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml.Serialization;


using PowerGui.Text;

using NScribe;
using TextAlignment = NScribe.TextAlignment;

using MineTro.Utils;
using MineTro.Data.Utils;
using GNUstep.Foundation;

#endregion

namespace MineTro.Data {
	[Serializable]
	public class NMRichText : IDisposable {
		public NMRichText(IUndoSource undo) : this( undo, new PowerGui.Text.Document() ) {
		}
		/// <summary>
		/// Text must be assigned before UndoProvider, because the undo source is stored on the
		/// document itself and the setter does nothing while Text is null.
		/// </summary>
		public NMRichText(IUndoSource undo, PowerGui.Text.Document doc) {
			if(doc == null)
				throw new ArgumentNullException( "doc" );
			if(undo == null)
				throw new ArgumentNullException( "undo" );
			Text = doc;
			UndoProvider = undo;
		}

		/// <summary>
		/// Detaches from document events and disposes the layout cell; the document itself is not
		/// disposed here.
		/// </summary>
		public void Dispose() {
			if(text != null)
				text.DocumentChanged -= text_DocumentChanged;
			if(_textCell != null) {
				_textCell.Dispose();
				_textCell = null;
			}
		}

		/// <summary>
		/// Stored on the document rather than in a field, so it reads null if Text is null.
		/// </summary>
		public IUndoSource UndoProvider {
			get {
				if(Text == null)
					return null;
				return Text.UndoSource;
			}
			private set {
				if(Text != null)
					Text.UndoSource = value;
			}
		}

		#region Serialization

		/// <summary>
		/// Builds a fresh Document from the attributed string, so the result shares no state with
		/// the string.
		/// </summary>
		internal static NMRichText FromAttributedString(IUndoSource undoProvider, NSAttributedString str) {
			PowerGui.Text.Document doc = NSStringDocument.GetDocument( str );
			return new NMRichText( undoProvider, doc );
		}
		internal NSAttributedString ToAttributedString() {
			return NSStringDocument.GetAttributedString( Text );
		}

		internal static NMRichText FromScreenWriter(IUndoSource undoProvider, string swXml) {
			return null;
		}

		internal string ToSWXml() {
			return null;
		}

		#endregion

		PowerGui.Text.Document text;
		public PowerGui.Text.Document Text {
			get {
				return text;
			}
			// On a real change, moves the DocumentChanged subscription to the new document, drops
			// the cell built for the old one, rebuilds it and raises TextChanged.
			private set {
				if(text == value) return;
				if(text != null)
					text.DocumentChanged -= text_DocumentChanged;
				text = value;
				if(text != null)
					text.DocumentChanged += text_DocumentChanged;
				if(_textCell != null) {
					_textCell.Dispose();
					_textCell = null;
				}
				// Reading TextCell builds the new cell at once, so changes made through its
				// DocumentUI are reported from the start.
				var tc = TextCell;
				OnTextChanged();
			}
		}

		void text_DocumentChanged(object sender, DocumentEventArgs e) {
			OnTextChanged();
		}

		public event EventHandler<GenericEventArgs<NMRichText>> TextChanged;

		protected virtual void OnTextChanged() {
			if(TextChanged != null)
				TextChanged( this, new GenericEventArgs<NMRichText>( this ) );
		}

		public int Length {
			get {
				return Text.Length;
			}
		}

		public string String {
			get {
				return Text.ToString();
			}
			// Replaces the full range 0..Length, so all old content is replaced in one edit and
			// the same Document instance, with its subscriptions and cell, is kept.
			set {
				Text.Replace( 0, Text.Length, value );
			}
		}

		/// <summary>
		/// Copies the other document's content into the current one rather than swapping instances;
		/// passing the current document returns early.
		/// </summary>
		public void SetText(PowerGui.Text.Document doc) {
			if(doc == Text)
				return;
			Text.Replace( 0, Text.Length, doc );
		}

		/// <summary>
		/// Only bold, italic, family and size are taken from the font, so color and other
		/// attributes already on the text stay as they are.
		/// </summary>
		public void SetFont(Font font) {
			var st = new PowerGui.Text.TextStyle( font );
			var newstyle = st.ToHashtable( PowerGui.Text.StyleFlag.Bold | PowerGui.Text.StyleFlag.Italic | PowerGui.Text.StyleFlag.FontFamily | PowerGui.Text.StyleFlag.EmSize );
			Text.ApplyTextStyles( 0, Text.Length, newstyle );
		}

		public void SetForegroundColor(Color color) {
			Text.SetTextStyle( 0, Text.Length, PowerGui.Text.StyleFlag.ForegroundColor, color );
		}

		/// <summary>
		/// Builds a font for each style run and keeps the one with the largest point size, so runs
		/// at 10pt and 14pt give the 14pt font; with no runs the result is null.
		/// </summary>
		public Font GetHeighestFont() {
			Font ret = null;
			foreach(var attr in Text.TextStyle) {
				var attrStyle = new PowerGui.Text.TextStyle( attr.Attributes );
				Font f = attrStyle.GetFont();
				if(ret == null || f.SizeInPoints > ret.SizeInPoints)
					ret = f;
			}
			return ret;
		}

		/// <summary>
		/// True when any run has no family name, or names a family that differs from the family
		/// actually resolved; empty text returns false.
		/// </summary>
		public bool HasUnknownFont() {
			if(Text.Length == 0)
				return false;
			foreach(var attr in Text.TextStyle) {
				var attrStyle = new PowerGui.Text.TextStyle( attr.Attributes );
				if(attrStyle.FontFamily == null)
					return true;
				if(attrStyle.FontFamily != attrStyle.ActualFamily.Name)
					return true;
			}
			return false;
		}

		#region ITextDocumentData

		/// <summary>
		/// Gives each thread its own FontCache, created on first use on that thread, so layouts on
		/// different threads never share one cache.
		/// </summary>
		class ThreadFontCache : IFontCacheSource {
			System.Threading.ThreadLocal<FontCache> fontCache = new System.Threading.ThreadLocal<FontCache>();

			public FontCache FontCache {
				get {
					FontCache cache = fontCache.Value;
					if(cache == null)
						fontCache.Value = cache = new FontCache();
					return cache;
				}
			}
		}

		/// <summary>
		/// Static, so every NMRichText on a thread measures with the same graphics source and font
		/// cache.
		/// </summary>
		static PowerGui.Text.ThreadedGraphicSource threadGraphicsSource = new PowerGui.Text.ThreadedGraphicSource();
		static ThreadFontCache threadFontCache = new ThreadFontCache();
		static PowerGui.Text.ThreadedGraphicSource ReferenceGraphics {
			get {
				return threadGraphicsSource;
			}
		}

		static IFontCacheSource SharedFontCache {
			get {
				return threadFontCache;
			}
		}

		[NonSerialized]
		TextDocumentCell _textCell;

		/// <summary>
		/// The DocumentUI subscription forwards edits made through the cell as TextChanged; it
		/// stays in place until the cell is disposed.
		/// </summary>
		internal TextDocumentCell TextCell {
			get {
				if(_textCell == null) {
					_textCell = new TextDocumentCell( ReferenceGraphics, Text, SharedFontCache );
					_textCell.DocumentUI.DocumentChanged += (sender, e) => {
						OnTextChanged();
					};
				}
				return _textCell;
			}
		}
		#endregion


		/// <summary>
		/// Bold reads the attribute at position 0 and is false when the attribute is missing or is
		/// not a bool; the setter applies the new value to the whole text.
		/// </summary>
		public bool Bold {
			get {
				object val = Text.TextStyle.GetAttribute( 0, StyleFlag.Bold );
				return val != null && val is bool && (bool)val;
			}
			set {
				Hashtable table = new Hashtable();
				table[PowerGui.Text.StyleFlag.Bold] = value;
				Text.ApplyTextStyles( 0, Text.Length, table );
			}
		}

		public bool Italic {
			get {
				object val = Text.TextStyle.GetAttribute( 0, StyleFlag.Italic );
				return val != null && val is bool && (bool)val;
			}
			set {
				Hashtable table = new Hashtable();
				table[PowerGui.Text.StyleFlag.Italic] = value;
				Text.ApplyTextStyles( 0, Text.Length, table );
			}
		}

		public float Kerning {
			get {
				object val = Text.TextStyle.GetAttribute( 0, StyleFlag.Kerning );
				if(val != null && val is float)
					return (float)val;
				else return 0;
			}
			set {
				Hashtable table = new Hashtable();
				table[PowerGui.Text.StyleFlag.Kerning] = value;
				Text.ApplyTextStyles( 0, Text.Length, table );
			}
		}

		public float Baseline {
			get {
				object val = Text.TextStyle.GetAttribute( 0, StyleFlag.Baseline );
				if(val != null && val is float)
					return (float)val;
				else return 0;
			}
			set {
				Hashtable table = new Hashtable();
				table[PowerGui.Text.StyleFlag.Baseline] = value;
				Text.ApplyTextStyles( 0, Text.Length, table );
			}
		}

		public byte Underline {
			get {
				object val = Text.TextStyle.GetAttribute( 0, StyleFlag.Underline );
				if(val != null && val is byte)
					return (byte)val;
				else return 0;
			}
			set {
				Hashtable table = new Hashtable();
				table[PowerGui.Text.StyleFlag.Underline] = value;
				Text.ApplyTextStyles( 0, Text.Length, table );
			}
		}

		public Color UnderlineColor {
			get {
				object val = Text.TextStyle.GetAttribute( 0, StyleFlag.UnderlineColor );
				if(val != null && val is Color)
					return (Color)val;
				else return Color.Empty;
			}
			set {
				Hashtable table = new Hashtable();
				table[PowerGui.Text.StyleFlag.UnderlineColor] = value;
				Text.ApplyTextStyles( 0, Text.Length, table );
			}
		}

		public Color TextColor {
			get {
				object val = Text.TextStyle.GetAttribute( 0, StyleFlag.ForegroundColor );
				if(val != null && val is Color)
					return (Color)val;
				else return Color.Empty;
			}
			set {
				Hashtable table = new Hashtable();
				table[PowerGui.Text.StyleFlag.ForegroundColor] = value;
				Text.ApplyTextStyles( 0, Text.Length, table );
			}
		}

		public Color StrikethroughColor {
			get {
				object val = Text.TextStyle.GetAttribute( 0, StyleFlag.StrikethroughColor );
				if(val != null && val is Color)
					return (Color)val;
				else return Color.Empty;
			}
			set {
				Hashtable table = new Hashtable();
				table[PowerGui.Text.StyleFlag.StrikethroughColor] = value;
				Text.ApplyTextStyles( 0, Text.Length, table );
			}
		}

		public byte Strikeout {
			get {
				object val = Text.TextStyle.GetAttribute( 0, StyleFlag.Strikethrough );
				if(val != null && val is byte)
					return (byte)val;
				else return 0;
			}
			set {
				Hashtable table = new Hashtable();
				table[PowerGui.Text.StyleFlag.Strikethrough] = value;
				Text.ApplyTextStyles( 0, Text.Length, table );
			}
		}

		/// <summary>
		/// With no BidiLevel set on the first line, the direction comes from the current thread's
		/// UI culture. The setter ignores negative values.
		/// </summary>
		public BidiLevel BidiLevel {
			get {
				object val = Text.LineStyle.GetAttribute( 0, LineStyleFlag.BidiLevel );
				if(val != null && val is BidiLevel)
					return (BidiLevel)val;
				if(!Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
					return NScribe.BidiLevel.LeftToRight;
				else
					return NScribe.BidiLevel.RightToLeft;
			}
			set {
				if(value < 0)
					return;
				Hashtable table = new Hashtable();
				table[PowerGui.Text.LineStyleFlag.BidiLevel] = value;
				Text.ApplyLineStyles( 0, Text.Length, table );
			}
		}

		public void ToggleBold() {
			Bold = !Bold;
		}

		public void ToggleItalic() {
			Italic = !Italic;
		}

		/// <summary>
		/// Cycles 0 to 1 to 2 and back to 0; any value of 2 or more goes to 0. Strikeout cycles the
		/// same way.
		/// </summary>
		public void ToggleUnderline() {
			Underline = (byte)(Underline < 2 ? Underline + 1 : 0);
		}

		public void ToggleStrikeout() {
			Strikeout = (byte)(Strikeout < 2 ? Strikeout + 1 : 0);
		}

		public void SetTextAlignmentLeft() {
			Alignment = TextAlignment.Near;
		}
		/// <summary>
		/// The assigned value is ignored: any assignment, false included, sets left alignment. The
		/// center and right variants behave the same way.
		/// </summary>
		public bool IsLeftTextAligment {
			get {
				return Alignment == TextAlignment.Near;
			}
			set {
				Alignment = TextAlignment.Near;
			}
		}

		public void SetTextAlignmentCenter() {
			Alignment = TextAlignment.Center;
		}
		public bool IsCenterTextAligment {
			get {
				return Alignment == TextAlignment.Center;
			}
			set {
				Alignment = TextAlignment.Center;
			}
		}

		public void SetTextAlignmentRight() {
			Alignment = TextAlignment.Far;
		}
		public bool IsRightTextAligment {
			get {
				return Alignment == TextAlignment.Far;
			}
			set {
				Alignment = TextAlignment.Far;
			}
		}
		/// <summary>
		/// Reads the first line's alignment and falls back to the enum's default value; the setter
		/// ignores values whose integer form is negative and applies the rest to all lines.
		/// </summary>
		TextAlignment Alignment {
			get {
				object val = Text.LineStyle.GetAttribute( 0, LineStyleFlag.Alignment );
				if(val != null && val is TextAlignment)
					return (TextAlignment)val;
				return default(TextAlignment);
			}
			set {
				if((int)value < 0)
					return;
				Hashtable table = new Hashtable();
				table[PowerGui.Text.LineStyleFlag.Alignment] = value;
				Text.ApplyLineStyles( 0, Text.Length, table );
			}
		}

		/// <summary>
		/// Reports 0 when the first character has no float size; negative sizes are ignored, but 0
		/// is applied.
		/// </summary>
		public float FontSize {
			get {
				object val = Text.TextStyle.GetAttribute( 0, StyleFlag.EmSize );
				if(val != null && val is float)
					return (float)val;
				return 0;
			}
			set {
				if(value < 0f) return;
				Hashtable table = new Hashtable();
				table[PowerGui.Text.StyleFlag.EmSize] = value;
				Text.ApplyTextStyles( 0, Text.Length, table );
			}
		}

		/// <summary>
		/// Without a family name at position 0, reports the family a default TextStyle resolves to.
		/// Null or empty names are ignored by the setter.
		/// </summary>
		public string FontFamily {
			get {
				object val = Text.TextStyle.GetAttribute( 0, StyleFlag.FontFamily );

				string ret = val as string;
				if(ret != null)
					return ret;
				else
					return new PowerGui.Text.TextStyle().ActualFamily.Name;
			}
			set {
				if(string.IsNullOrEmpty( value )) return;
				Hashtable table = new Hashtable();
				table[PowerGui.Text.StyleFlag.FontFamily] = value;
				Text.ApplyTextStyles( 0, Text.Length, table );
			}
		}

		/// <summary>
		/// Works run by run, so mixed sizes keep their spacing: 10pt and 12pt runs become 11pt and
		/// 12 becomes 13.
		/// </summary>
		public void IncreaseFontSize() {
			Text.ChangeTextStyle( 0, Text.Length, delegate(ReadonlyHashtable style) {
				PowerGui.Text.TextStyle t = new PowerGui.Text.TextStyle( style );
				t.EmSize++;
				return new ReadonlyHashtable( t.ToHashtable() );
			} );
		}

		/// <summary>
		/// Only runs larger than 1 shrink, by one each: a 2pt run becomes 1pt, and a 1pt run is
		/// returned unchanged.
		/// </summary>
		public void DecreaseFontSize() {
			Text.ChangeTextStyle( 0, Text.Length, delegate(ReadonlyHashtable style) {
				PowerGui.Text.TextStyle t = new PowerGui.Text.TextStyle( style );
				if(t.EmSize > 1f) {
					t.EmSize--;
					return new ReadonlyHashtable( t.ToHashtable() );
				}
				// don't change value
				return style;
			} );
		}
	}
}
