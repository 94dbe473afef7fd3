using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using GNUstep.AppKit;
using MineTro.Data;
using MineTro.Data.Utils;

namespace GNUstep.Foundation
{
	/// <summary>
	/// A string with attribute dictionaries over ranges of it, read from and written to the
	/// NSAttributedString element of a document: the string, then one run per range whose
	/// children are named after the attribute keys.
	/// </summary>
	[Serializable]
	public class NSAttributedString
	{
		protected string _string = "";
		protected Dictionary<NSRange, Dictionary<string, object>> _formatTags = new Dictionary<NSRange, Dictionary<string, object>>();

		public NSAttributedString()
		{
		}

		public string String
		{
			get { return _string; }
			set { _string = value ?? ""; }
		}

		public IDictionary<NSRange, Dictionary<string, object>> Attributes
		{
			get { return _formatTags; }
		}

		public void ReadXml(XmlReader reader)
		{
			XPathNavigator nav = new XPathDocument(reader).CreateNavigator();
			XPathNavigator node = nav.SelectSingleNode("NSAttributedString/string");
			String = node != null ? node.Value : "";
			foreach (XPathNavigator run in nav.Select("NSAttributedString/attributes/attributeRun"))
			{
				XPathNavigator rangeNode = run.SelectSingleNode("range");
				if (rangeNode == null)
					continue;
				NSRange range = NMXmlHelper.ReadNSRange(rangeNode.ReadSubtree());
				var attributes = new Dictionary<string, object>();
				foreach (XPathNavigator item in run.SelectChildren(XPathNodeType.Element))
				{
					if (item.Name != "range")
						attributes[item.Name] = ReadValue(item);
				}
				_formatTags[range] = attributes;
			}
		}

		static object ReadValue(XPathNavigator item)
		{
			XPathNavigator child = item.SelectSingleNode("*");
			if (child == null)
			{
				if (item.Name == NSStringDocument.NSUnderlineStyleAttributeName || item.Name == NSStringDocument.NSStrikethroughStyleAttributeName)
					return XmlConvert.ToInt32(item.Value);
				if (item.Name == NSStringDocument.NSKernAttributeName || item.Name == NSStringDocument.NSBaselineOffsetAttributeName)
					return NMXmlHelper.GetFloatFromString(item.Value);
				return item.Value;
			}
			switch (child.Name)
			{
				case "NSFont":
					return NMXmlHelper.ReadNSFontData(child.ReadSubtree());
				case "NMWinFont":
					return NMXmlHelper.ReadNMWinFont(child.ReadSubtree());
				case "NSColor":
					return NMXmlHelper.ReadColorElement(child.ReadSubtree());
				case "NSParagraphStyle":
					NSParagraphStyle style = new NSParagraphStyle();
					style.ReadXml(item.ReadSubtree());
					return style;
				default:
					return item.Value;
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("NSAttributedString");
			writer.WriteElementString("string", String);
			writer.WriteStartElement("attributes");
			foreach (KeyValuePair<NSRange, Dictionary<string, object>> run in _formatTags)
			{
				writer.WriteStartElement("attributeRun");
				NMXmlHelper.WriteNSRange(writer, "range", run.Key);
				foreach (KeyValuePair<string, object> attribute in run.Value)
					WriteValue(writer, attribute.Key, attribute.Value);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		static void WriteValue(XmlWriter writer, string key, object value)
		{
			if (value == null)
				return;
			if (value is Color)
			{
				NMXmlHelper.WriteNSColor(writer, key, (Color)value);
				return;
			}
			if (value is float)
			{
				NMXmlHelper.WriteFloat(writer, key, (float)value);
				return;
			}
			writer.WriteStartElement(key);
			if (value is Font)
				NMXmlHelper.WriteNSFontData(writer, (Font)value);
			else if (value is NMWinFont)
				NMXmlHelper.WriteNMWinFont(writer, (NMWinFont)value);
			else if (value is NSParagraphStyle)
				((NSParagraphStyle)value).WriteXml(writer);
			else if (value is int)
				writer.WriteString(XmlConvert.ToString((int)value));
			else
				writer.WriteString(value.ToString());
			writer.WriteEndElement();
		}
	}
}
