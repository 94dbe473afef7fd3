/*
 * Holds a platform's name and version and round-trips them through XML as a PlatformInfo element,
 * with ReadXml searching for the same element names that WriteXml emits.
 */
namespace MineTro.Common
{
	using System;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Xml.Schema;
	using System.Xml.XPath;

	public class PlatformInformation : IXmlSerializable
	{
#region var
		string _name;
		string _version;
#endregion

#region ctor
		public PlatformInformation()
		{
		}
#endregion

#region props
		public string Name { get { return _name; } set { _name = value; } }
		public string Version { get { return _version; } set { _version = value; } }
#endregion

#region IXmlSerializable Members
		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			// The whole reader is loaded first. Each // path matches PlatformInfo anywhere in the
			// input, and an absent child element leaves its property unchanged.
			XPathDocument doc = new XPathDocument(reader);
			XPathNavigator navigator = doc.CreateNavigator();

			XPathNavigator valueNode = navigator.SelectSingleNode("//PlatformInfo/Name");
			if (valueNode != null) Name = valueNode.Value;

			valueNode = navigator.SelectSingleNode("//PlatformInfo/Version");
			if (valueNode != null) Version = valueNode.Value;
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("PlatformInfo");
			// Null or empty values are omitted, so reading this output back leaves those
			// properties as they were.
			if (!string.IsNullOrEmpty(Name)) writer.WriteElementString("Name", Name);
			if (!string.IsNullOrEmpty(Version)) writer.WriteElementString("Version", Version);
			writer.WriteEndElement();
		}
#endregion

#region ToString
		public override string ToString()
		{
			return string.Format("{0} {1}", Name, Version);
		}
#endregion
	}
}
