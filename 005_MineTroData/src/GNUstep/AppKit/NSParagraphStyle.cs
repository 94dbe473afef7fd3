/*
 * Holds paragraph formatting values (alignment, base writing direction, default tab interval,
 * first-line and head indents, header level) and moves them to and from XML through
 * IXmlSerializable. WriteXml emits one NSParagraphStyle element with one child element per value.
 * ReadXml looks for those children under NSParagraphStyleAttributeName/NSParagraphStyle, relative
 * to where the reader is placed, so the written element needs that outer wrapper for a read to
 * find it.
 */
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Xml.Schema;
using MineTro.Data;
using MineTro.Data.Utils;
namespace GNUstep.AppKit
{
	//NSParagraphStyle
	public class NSParagraphStyle : IXmlSerializable
	{
		#region protected/implementation
		private NSTextAlignment _alignment;
		private NSWritingDirection _baseWritingDirection;
		private float _defaultTabInterval;
		private float _firstLineHeadIndent;
		private int _headerLevel;
		private float _headIndent;
		#endregion protected/implementation
		
		#region public wrapper functions
		
		/// <summary>
		/// Each Get method returns its matching property. HeaderLevel and DefaultTabInterval have
		/// no such wrapper.
		/// </summary>
		public virtual NSTextAlignment GetAlignment() { return Alignment; }
		public virtual float GetFirstLineHeadIndent() { return FirstLineHeadIndent; }
		public virtual float GetHeadIndent() { return HeadIndent; }
		public virtual NSWritingDirection GetBaseWritingDirection() { return BaseWritingDirection; }

		#endregion public wrapper functions

		#region XML IO
		
		public System.Xml.Schema.XmlSchema GetSchema()
		{
			// IXmlSerializable implementations return null here.
			return null;
		}
		public void ReadXml(System.Xml.XmlReader reader)
		{
			// The whole subtree is loaded first so that each value can be found by path. A missing
			// element leaves its field as it was, and if an element appears twice, the last one
			// wins.
			XPathDocument doc = new XPathDocument(reader);
			XPathNavigator nav = doc.CreateNavigator();
		
			//alignment
			foreach(XPathNavigator sub in nav.Select(@"NSParagraphStyleAttributeName/NSParagraphStyle/alignment"))
			{
				string text = sub.InnerXml;
				int alignment;
				// Text that is not an integer is skipped, so the previous alignment stays in
				// place.
				if(int.TryParse(text, out alignment))
				{
					this.Alignment = NMXmlHelper.EnumReader<NSTextAlignment>.Read(alignment);
				}
			}
			//baseWritingDirection
			foreach(XPathNavigator sub in nav.Select(@"NSParagraphStyleAttributeName/NSParagraphStyle/baseWritingDirection"))
			{
				string text = sub.InnerXml;
				int writingDirection;
				if(int.TryParse(text, out writingDirection))
				{
					this.BaseWritingDirection = NMXmlHelper.EnumReader<NSWritingDirection>.Read(writingDirection);
				}
			}
			//defaultTabInterval
			foreach(XPathNavigator sub in nav.Select(@"NSParagraphStyleAttributeName/NSParagraphStyle/defaultTabInterval"))
			{
				string text = sub.InnerXml;
				this.DefaultTabInterval = NMXmlHelper.GetFloatFromString(text);
			}			
			//firstlLineHeadIndent
			foreach(XPathNavigator sub in nav.Select(@"NSParagraphStyleAttributeName/NSParagraphStyle/firstLineHeadIntend"))
			{
				string text = sub.InnerXml;
				this.FirstLineHeadIndent = NMXmlHelper.GetFloatFromString(text);
			}
			//headerLevel
			foreach(XPathNavigator sub in nav.Select(@"NSParagraphStyleAttributeName/NSParagraphStyle/headerLevel"))
			{
				string text = sub.InnerXml;
				// XmlConvert.ToInt32 throws a FormatException on non-integer text, unlike the
				// TryParse checks used for the enums above.
				this.HeaderLevel = XmlConvert.ToInt32(text);
			}
			//headIndent
			foreach(XPathNavigator sub in nav.Select(@"NSParagraphStyleAttributeName/NSParagraphStyle/headIndent"))
			{
				string text = sub.InnerXml;
				this.HeadIndent = NMXmlHelper.GetFloatFromString(text);
			}
		}
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("NSParagraphStyle");
			// Enums are written as integer strings, such as "2", which is the form ReadXml parses
			// back with int.TryParse.
			NMXmlHelper.WriteString(writer, "alignment", ((int)Alignment).ToString());
			NMXmlHelper.WriteString(writer, "baseWritingDirection", ((int)BaseWritingDirection).ToString());
			NMXmlHelper.WriteString(writer, "defaultTabInterval", DefaultTabInterval);
			// The element name "firstLineHeadIntend" must stay identical to the one ReadXml
			// selects, or first-line indents will not survive a round trip.
			NMXmlHelper.WriteString(writer, "firstLineHeadIntend", FirstLineHeadIndent);
			NMXmlHelper.WriteString(writer, "headerLevel", HeaderLevel);
			NMXmlHelper.WriteString(writer, "headIndent", HeadIndent);
			writer.WriteEndElement();
		}

		#endregion XML IO
		
		#region Properties (GNUstep wrapper)

		public NSTextAlignment Alignment
		{
			get { return _alignment; }
			set { _alignment = value; }
		}
		public NSWritingDirection BaseWritingDirection
		{
			get { return _baseWritingDirection; }
			set { _baseWritingDirection = value; }
		}
		public float DefaultTabInterval
		{
			get { return _defaultTabInterval; }
			set { _defaultTabInterval = value; }
		}
		public float FirstLineHeadIndent
		{
			get { return _firstLineHeadIndent; }
			set { _firstLineHeadIndent = value; }
		}
		public int HeaderLevel
		{
			get { return _headerLevel; }
			set { _headerLevel = value; }
		}
		public float HeadIndent
		{
			get { return _headIndent; }
			set { _headIndent = value; }
		}
		#endregion Properties (GNUstep wrapper)
	}
}
