/*
 * A hyperlink data object holding a link type, a URL, two argument strings and a color, each with
 * its own change event, recorded for undo and written to an NMHyperlink XML element. Every setter
 * returns on an equal value, opens an undo group, sets IsDirty, records a closure that restores
 * the old value, stores the new one and raises its event. ReadXml goes through the same setters,
 * so loaded values are undo-recorded and marked dirty like edits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using MineTro.Common;
using MineTro.Data.Graphics;
using MineTro.Data.Utils;
using MineTro.Utils;

namespace MineTro.Data
{
	[Serializable]
	public class NMHyperlink: ICommonDataObject, IUndoSource, IXmlSerializable
	{
		/// <summary>
		/// The unsaved-change flag. Each property setter in this class sets it to true, and none
		/// sets it back to false.
		/// </summary>
		private bool _isDirty;
		public event EventHandler<GenericEventArgs<bool>> IsDirtyChanged;
		private NMHyperlinkLinkType _linkType;
		public event EventHandler<GenericEventArgs<NMHyperlinkLinkType>> LinkTypeChanged;
		private string _linkUrl;
		public event EventHandler<GenericEventArgs<string>> LinkUrlChanged;
		private string _linkArg;
		public event EventHandler<GenericEventArgs<string>> LinkArgChanged;
		private string _linkArg2;
		public event EventHandler<GenericEventArgs<string>> LinkArg2Changed;
		private Color _linkColor;
		public event EventHandler<GenericEventArgs<Color>> LinkColorChanged;
		public virtual bool IsDirty {
			get { return _isDirty; }
			set {
				// object.Equals on the boxed values makes an unchanged assignment a no-op: it adds
				// no undo entry and raises no event.
				if (object.Equals(_isDirty, value)) return;
				bool oldValue = _isDirty;
				// The undo closure re-enters this setter with the captured old value, so undoing
				// also raises IsDirtyChanged. This entry's description is empty.
				UndoManager.Add(this, "", delegate { IsDirty = oldValue; });
				_isDirty = value;
				OnIsDirtyChanged(new GenericEventArgs<bool>(value));
			}
		}
		protected virtual void OnIsDirtyChanged(GenericEventArgs<bool> e)
		{
			EventHandler<GenericEventArgs<bool>> ev = IsDirtyChanged;
			if (ev != null) ev(this, e);
		}
		public virtual NMHyperlinkLinkType LinkType {
			get { return _linkType; }
			set {
				if (object.Equals(_linkType, value)) return;
				// The group folds the IsDirty entry and the LinkType entry into one undo step
				// labelled via MsgStr.ChangeX. Disposal at the end of the using block closes the
				// group even if a handler throws.
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "LinkTyp"))) {
					// Dirty is set before the value is stored, so LinkTypeChanged handlers already
					// see IsDirty as true.
					IsDirty = true;
					NMHyperlinkLinkType oldValue = _linkType;
					// The closure goes through the setter, not the field, so undo repeats the
					// equality check and raises LinkTypeChanged.
					UndoManager.Add(this, delegate { LinkType = oldValue; });
					_linkType = value;
					OnLinkTypeChanged(new GenericEventArgs<NMHyperlinkLinkType>(value));
				}
			}
		}
		protected virtual void OnLinkTypeChanged(GenericEventArgs<NMHyperlinkLinkType> e)
		{
			EventHandler<GenericEventArgs<NMHyperlinkLinkType>> ev = LinkTypeChanged;
			if (ev != null) ev(this, e);
		}
		public virtual string LinkUrl {
			get { return _linkUrl; }
			set {
				// Strings compare by value. Null and empty differ, so switching between them
				// counts as a change.
				if (object.Equals(_linkUrl, value)) return;
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "LinkUrl"))) {
					IsDirty = true;
					string oldValue = _linkUrl;
					UndoManager.Add(this, delegate { LinkUrl = oldValue; });
					_linkUrl = value;
					OnLinkUrlChanged(new GenericEventArgs<string>(value));
				}
			}
		}
		protected virtual void OnLinkUrlChanged(GenericEventArgs<string> e)
		{
			EventHandler<GenericEventArgs<string>> ev = LinkUrlChanged;
			if (ev != null) ev(this, e);
		}
		public virtual string LinkArg {
			get { return _linkArg; }
			set {
				if (object.Equals(_linkArg, value)) return;
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "LinkArg"))) {
					IsDirty = true;
					string oldValue = _linkArg;
					UndoManager.Add(this, delegate { LinkArg = oldValue; });
					_linkArg = value;
					OnLinkArgChanged(new GenericEventArgs<string>(value));
				}
			}
		}
		protected virtual void OnLinkArgChanged(GenericEventArgs<string> e)
		{
			EventHandler<GenericEventArgs<string>> ev = LinkArgChanged;
			if (ev != null) ev(this, e);
		}
		public virtual string LinkArg2 {
			get { return _linkArg2; }
			set {
				if (object.Equals(_linkArg2, value)) return;
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "LinkArg2"))) {
					IsDirty = true;
					string oldValue = _linkArg2;
					UndoManager.Add(this, delegate { LinkArg2 = oldValue; });
					_linkArg2 = value;
					OnLinkArg2Changed(new GenericEventArgs<string>(value));
				}
			}
		}
		protected virtual void OnLinkArg2Changed(GenericEventArgs<string> e)
		{
			EventHandler<GenericEventArgs<string>> ev = LinkArg2Changed;
			if (ev != null) ev(this, e);
		}
		public virtual Color LinkColor {
			get { return _linkColor; }
			set {
				if (object.Equals(_linkColor, value)) return;
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "LinkColor"))) {
					IsDirty = true;
					Color oldValue = _linkColor;
					UndoManager.Add(this, delegate { LinkColor = oldValue; });
					_linkColor = value;
					OnLinkColorChanged(new GenericEventArgs<Color>(value));
				}
			}
		}
		protected virtual void OnLinkColorChanged(GenericEventArgs<Color> e)
		{
			EventHandler<GenericEventArgs<Color>> ev = LinkColorChanged;
			if (ev != null) ev(this, e);
		}

		public NMHyperlink():this(NMHyperlinkLinkType.File)
		{
		}
		public NMHyperlink(NMHyperlinkLinkType type):this(type, null, null, null, Color.Empty)
		{
		}
		public NMHyperlink(NMHyperlinkLinkType type, string url, string arg1, string arg2, Color color)
		{
			// _linkType starts at 0, which no named link type uses, so any named type marks the
			// object dirty here. Null strings and Color.Empty equal the field defaults and are
			// skipped.
			LinkType = type;
			LinkUrl = url;
			LinkArg = arg1;
			LinkArg2 = arg2;
			LinkColor = color;
		}
		/// <summary>
		/// Reads from a navigator positioned above an NMHyperlink element. Every child is optional,
		/// and a missing one leaves the current value, so reading into a used object merges instead
		/// of resetting it.
		/// </summary>
		public void ReadXml(XPathNavigator navigator)
		{
			XPathNavigator navigator2 = navigator.SelectSingleNode("NMHyperlink/linkType");
			if (navigator2 != null)
				LinkType = NMXmlHelper.EnumReader<NMHyperlinkLinkType>.Read(navigator2.ValueAsInt);

			navigator2 = navigator.SelectSingleNode("NMHyperlink/linkURL");
			if (navigator2 != null)
				LinkUrl = navigator2.Value;

			navigator2 = navigator.SelectSingleNode("NMHyperlink/linkArg");
			if (navigator2 != null)
				LinkArg = navigator2.Value;

			navigator2 = navigator.SelectSingleNode("NMHyperlink/linkArg2");
			if (navigator2 != null)
				LinkArg2 = navigator2.Value;

			navigator2 = navigator.SelectSingleNode("NMHyperlink/linkColor");
			// ReadSubtree passes only the color element to the color reader.
			if (navigator2 != null)
				LinkColor = NMXmlHelper.ReadColorElement(navigator2.ReadSubtree());
		}
		string ICommonDataObject.FriendlyName {
			get { return  "NMHyperlink"; }
		}
		public XmlSchema GetSchema()
		{
			return null;
		}
		public void ReadXml(XmlReader reader)
		{
			// Buffers the XML into an XPathDocument so the navigator overload can query by path.
			// The document root sits above NMHyperlink, which matches those paths.
			XPathDocument doc = new XPathDocument(reader);
			this.ReadXml(doc.CreateNavigator());
		}
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("NMHyperlink");

			// The link type is stored as its number, e.g. Url as 2, which ReadXml parses back with
			// ValueAsInt.
			NMXmlHelper.WriteString(writer, "linkType", ((int) LinkType).ToString());
			// Null strings produce no element, so a later read keeps the target's existing value.
			// The color element is always written.
			if (LinkUrl != null) NMXmlHelper.WriteString(writer, "linkURL", LinkUrl);
			if (LinkArg != null) NMXmlHelper.WriteString(writer, "linkArg", LinkArg);
			if (LinkArg2 != null) NMXmlHelper.WriteString(writer, "linkArg2", LinkArg2);
			NMXmlHelper.WriteNSColor(writer, "linkColor", LinkColor);

			writer.WriteEndElement();
		}
		public UndoManager UndoManager {
			get { return _undoManager; }
			set { _undoManager = value; }
		}
		private UndoManager _undoManager;

		public override string ToString()
		{
			string typeString = GetTypeString();
			// With no URL the label stands alone, e.g. an EMail link with an empty LinkUrl yields
			// just MsgStr.eMail.
			if (string.IsNullOrEmpty(LinkUrl)) return typeString;
			return string.Format("{0}: {1}", typeString, LinkUrl);
		}
		
		private string GetTypeString()
		{
			switch (LinkType) {
				case NMHyperlinkLinkType.File:
					return MsgStr.LocalFile;
				case NMHyperlinkLinkType.Url:
					return MsgStr.Url;
				case NMHyperlinkLinkType.MineTroDocumentUrl:
					return MsgStr.MineTroUrl;
				case NMHyperlinkLinkType.MineTroDocumentFile:
					return MsgStr.MineTroFile;
				case NMHyperlinkLinkType.EMail:
					return MsgStr.eMail;
				// Unnamed values such as 0 give an empty label.
				default:
					return "";
			}
		}
	}
}
