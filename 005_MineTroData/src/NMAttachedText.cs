/*
 * Keeps a note's rich text, a category string and a selected range for a map branch, with undo and
 * change notification for each edit. Each public setter opens an undo group, marks the object
 * dirty, records an undo step that restores the old value through the same setter, then raises its
 * change event. Text edits made inside the NMRichText document are forwarded as TextChanged and
 * FilterTextChanged, so search filters see them. The object also reads and writes itself as XML,
 * and lets search and replace see its text as a single note chunk.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;

using MineTro.Utils;
using MineTro.Common;
using MineTro.Search;

using PowerGui.Text;
using System.Collections;
using MineTro.Data.Utils;
using GNUstep.Foundation;

#endregion

namespace MineTro.Data {

	[Serializable]
	public class NMAttachedText : ICommonDataObject, IUndoSource, IXmlSerializable, ISearchReplaceTarget, IFilter {
		public NMAttachedText() {
		}

		#region IsDirty
		/// <summary>
		/// Backing value for IsDirty, changed only through the property so that each change gets an
		/// undo step.
		/// </summary>
		private bool _isDirty;
		public virtual bool IsDirty {
			get {
				return _isDirty;
			}
			set {
				// Setting the current value again returns early, so it records no undo step and
				// raises no event.
				if(object.Equals( _isDirty, value )) return;
				var oldValue = _isDirty;
				UndoManager.Add( this, "", delegate() { IsDirty = oldValue; } );
				_isDirty = value;
				OnIsDirtyChanged( new GenericEventArgs<bool>( value ) );
			}
		}

		protected virtual void OnIsDirtyChanged(GenericEventArgs<bool> e) {
			if(IsDirtyChanged != null)
				IsDirtyChanged( this, e );
		}
		public event EventHandler<GenericEventArgs<bool>> IsDirtyChanged;
		#endregion

		/// <summary>
		/// Assigns Category through its setter, so the assignment goes through undo and marks the
		/// object dirty, then returns this for chaining.
		/// </summary>
		public virtual object InitWithCategoryAndUndoManager(string _cat, UndoManager _um) {
			Category = _cat;
			return this;
		}

		public virtual string GetCategory() {
			return Category;
		}

		public string FriendlyName {
			get {
				return "attached text";
			}
		}

		/// <summary>
		/// Undo history belongs to the owning branch; while Branch is unset this returns null.
		/// </summary>
		public UndoManager UndoManager {
			get {
				if(Branch == null) return null;
				return Branch.UndoManager;
			}
		}

		NMMapBranch _branch;
		public NMMapBranch Branch {
			get {
				return _branch;
			}
			internal set {
				_branch = value;
			}
		}
		
		/// <summary>
		/// Calls SetTextImpl directly rather than the Text setter, so lazy creation records no undo
		/// step, leaves IsDirty as it is and raises no TextChanged.
		/// </summary>
		protected virtual void CreateEmptyText() {
			SetTextImpl( new NMRichText( this ) );
			Text.SetFont( NMPreferences.Instance.BranchNotesFont );
		}

		NMRichText _text;
		/// <summary>
		/// Never returns null: the first read creates an empty document in the preferred notes
		/// font.
		/// </summary>
		public virtual NMRichText Text {
			get {
				if(_text == null)
					CreateEmptyText();
				
				return _text;
			}
			set {
				if(object.Equals( _text, value )) return;

				// The undo group joins the dirty flag and the text swap, so one undo step restores
				// both.
				using(UndoManager.BeginGroup(this, string.Format( MsgStr.ChangeX, "Text" ))) {
					IsDirty = true;
					var oldValue = _text;
					UndoManager.Add( this, delegate() { Text = oldValue; } );
					SetTextImpl( value );
					OnTextChanged( new GenericEventArgs<NMRichText>( value ) );
				}
			}
		}

		/// <summary>
		/// Moves the TextChanged subscription from the old document to the new one, so edits inside
		/// a replaced document no longer reach this object.
		/// </summary>
		void SetTextImpl(NMRichText value) {
			if(_text != null)
				_text.TextChanged -= _text_TextChanged;
			_text = value;
			if(_text != null)
				_text.TextChanged +=_text_TextChanged;
		}
		
		void _text_TextChanged(object sender, GenericEventArgs<NMRichText> e) {
			OnTextChanged( e );
		}

		/// <summary>
		/// FilterTextChanged is raised along with TextChanged, so search filters re-run after any
		/// text edit, whether the whole object was replaced or edited in place.
		/// </summary>
		protected virtual void OnTextChanged(GenericEventArgs<NMRichText> e) {
			if(TextChanged!=null)
				TextChanged( this, e );
			if(FilterTextChanged != null)
				FilterTextChanged( this, EventArgs.Empty );
		}
		public event EventHandler<GenericEventArgs<NMRichText>> TextChanged;

		string _category;
		public virtual string Category {
			get {
				return _category;
			}
			set {
				if(object.Equals( _category, value )) return;

				using(UndoManager.BeginGroup(this, string.Format( MsgStr.ChangeX, "Category" ))) {
					IsDirty = true;
					var oldValue = _category;
					UndoManager.Add( this, delegate() { Category = oldValue; } );
					_category = value;
					OnCategoryChanged( new GenericEventArgs<string>( value ) );
				}
			}
		}

		protected virtual void OnCategoryChanged(GenericEventArgs<string> e) {
			if(CategoryChanged!=null)
				CategoryChanged( this, e );
		}
		public event EventHandler<GenericEventArgs<string>> CategoryChanged;

		NSRange _selectedRange;
		public virtual NSRange SelectedRange {
			get {
				return _selectedRange;
			}
			set {
				if(object.Equals( _selectedRange, value )) return;

				using(UndoManager.BeginGroup(this, string.Format( MsgStr.ChangeX, "SelectedRange" ))) {
					IsDirty = true;
					var oldValue = _selectedRange;
					UndoManager.Add( this, delegate() { SelectedRange = oldValue; } );
					_selectedRange = value;
					OnSelectedRangeChanged( new GenericEventArgs<NSRange>( value ) );
				}
			}
		}

		protected virtual void OnSelectedRangeChanged(GenericEventArgs<NSRange> e) {
			if(SelectedRangeChanged!=null)
				SelectedRangeChanged( this, e );
		}
		public event EventHandler<GenericEventArgs<NSRange>> SelectedRangeChanged;

		#region xmlserializable
		public XmlSchema GetSchema() {
			return null;
		}

		/// <summary>
		/// Loads the whole subtree into an XPathDocument and reads three optional children under
		/// the NMAttachedText root; a missing child leaves that property as it is. Values are
		/// assigned through the public setters, so loading records undo steps and marks the object
		/// dirty.
		/// </summary>
		public void ReadXml(XmlReader reader) {
			var xmldoc = new XPathDocument( reader );
			XPathNavigator xpNav = xmldoc.CreateNavigator();
			var xnTextNav = xpNav.SelectSingleNode( "NMAttachedText/text/NSAttributedString" );
			if(xnTextNav != null) {
				NSAttributedString str = new NSAttributedString();
				str.ReadXml( xnTextNav.ReadSubtree() );
				Text = NMRichText.FromAttributedString( this, str );
			}
			xnTextNav = xpNav.SelectSingleNode( "NMAttachedText/category" );
			if(xnTextNav != null) {
				Category = xnTextNav.Value;
			}
			xnTextNav = xpNav.SelectSingleNode( "NMAttachedText/selectedRange" );
			if(xnTextNav != null) {
				SelectedRange = Utils.NMXmlHelper.ReadNSRange( xnTextNav.ReadSubtree() );
			}
		}

		/// <summary>
		/// The text element is always written, even when empty; category is written only when
		/// non-null, and selectedRange is always written.
		/// </summary>
		public void WriteXml(XmlWriter writer) {
			writer.WriteStartElement( "NMAttachedText" );
			writer.WriteStartElement( "text" );
			if(Text != null)
				Text.ToAttributedString().WriteXml( writer );
			writer.WriteEndElement();
			if(Category != null)
				Utils.NMXmlHelper.WriteString( writer, "category", Category );
			Utils.NMXmlHelper.WriteNSRange( writer, "selectedRange", SelectedRange );
			writer.WriteEndElement();
		}

		#endregion

		#region ISearchReplaceTarget

		public event EventHandler FilterTextChanged;
	
		/// <summary>
		/// Yields one Note chunk holding the plain string when the text is non-empty; empty text
		/// yields no chunks, so search skips it.
		/// </summary>
		public System.Collections.Generic.IEnumerable<TextChunk> GetTextChunks(FilterOptions options) {
			if(Text.Length > 0)
				yield return new TextChunk { Text = new StringReader( Text.String ), Category = SearchCategory.Note };
		}
	
		public System.Collections.Generic.IEnumerable<IFilter> GetChildFilters(FilterOptions options) {
			yield break;
		}

		/// <summary>
		/// Edits the underlying document in place; the change comes back through
		/// NMRichText.TextChanged and raises this object's TextChanged and FilterTextChanged. The
		/// category argument is not read because only one kind of chunk is produced.
		/// </summary>
		public void Replace(SearchCategory category, int index, int length, string newValue) {
			Text.Text.Replace( index, length, newValue );
		}

		#endregion
	}

}
