/*
 * Holds an application's name, edition, version and product version id as strings and round-trips
 * them through XML as an AppInfo element. ReadXml looks up the same element names that WriteXml
 * emits, so the two must stay in step.
 */
namespace MineTro.Common
{
	using System;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Xml.Schema;
	using System.Xml.XPath;

	public class ApplicationInformation : IXmlSerializable
	{
#region var
		string _name;
		string _edition;
		string _version;
		string _productVersionId;
#endregion

#region ctor
		public ApplicationInformation()
		{
		}
#endregion

#region props
		public string ProductVersionId { get { return _productVersionId; } set { _productVersionId = value; } }
		public string Name { get { return _name; } set { _name = value; } }
		public string Edition { get { return _edition; } set { _edition = value; } }
		public string Version { get { return _version; } set { _version = value; } }
#endregion

#region IXmlSerializable Members
		/// <summary>
		/// Returns null, so this type supplies no schema for its XML.
		/// </summary>
		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			// Loading the reader into an XPathDocument reads the whole input. The // paths then
			// match an AppInfo element at any depth, and a missing child element leaves its
			// property at its current value.
			XPathDocument doc = new XPathDocument(reader);
			XPathNavigator navigator = doc.CreateNavigator();

			XPathNavigator valueNode = navigator.SelectSingleNode("//AppInfo/ProductVersionId");
			if (valueNode != null) ProductVersionId = valueNode.Value;

			valueNode = navigator.SelectSingleNode("//AppInfo/Name");
			if (valueNode != null) Name = valueNode.Value;

			valueNode = navigator.SelectSingleNode("//AppInfo/Edition");
			if (valueNode != null) Edition = valueNode.Value;

			valueNode = navigator.SelectSingleNode("//AppInfo/Version");
			if (valueNode != null) Version = valueNode.Value;
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("AppInfo");
			// ProductVersionId is written whatever its value. The three fields below are left out
			// when null or empty, so reading the output back keeps whatever values those
			// properties already hold.
			writer.WriteElementString("ProductVersionId", ProductVersionId);
			if (!string.IsNullOrEmpty(Name)) writer.WriteElementString("Name", Name);
			if (!string.IsNullOrEmpty(Edition)) writer.WriteElementString("Edition", Edition);
			if (!string.IsNullOrEmpty(Version)) writer.WriteElementString("Version", Version);
			writer.WriteEndElement();
		}
#endregion

#region ToString
		public override string ToString()
		{
			// For example, Name "A", Version "1.2" and ProductVersionId "P" give "A 1.2 (P)". A
			// null part shows as empty.
			return string.Format("{0} {1} ({2})", Name, Version, ProductVersionId);
		}
#endregion
	}
}
