/*
 * Records which application and operating system produced a document, and moves that record to and
 * from XML. CreateInstance fills both parts from the running assembly and Environment.OSVersion.
 * On write, EditorInformation hands the writer to each part, which emits its own application or
 * platform element with a child element for each non-empty value. On read, it finds each element
 * and passes a subtree reader to the matching part, so each part's XPath paths begin with its own
 * element name.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Xml.XPath;
using MineTro.Utils;
using Environment = System.Environment;

namespace MineTro.Data
{
	public class EditorInformation : IXmlSerializable
	{
		private ApplicationInformation _applicationInformation;
		private PlatformInformation _platformInformation;

		/// <summary>
		/// This method is used to create new EditorInformation instance
		/// with the current platform information
		/// </summary>
		public static EditorInformation CreateInstance()
		{
			// Edition is never set here, so a freshly created record writes no edition element.
			EditorInformation information = new EditorInformation();
			information.ApplicationInformation = new ApplicationInformation();
			information.ApplicationInformation.Name = AppInfo.AssemblyTitle;
			information.ApplicationInformation.Version = AppInfo.AssemblyVersion.ToString();
			information.PlatformInformation = new PlatformInformation();
			// Platform.ToString gives the PlatformID member name, such as Win32NT, rather than its
			// number.
			information.PlatformInformation.Name = Environment.OSVersion.Platform.ToString();
			information.PlatformInformation.Version = Environment.OSVersion.Version.ToString();
			return information;
		}

		public ApplicationInformation ApplicationInformation
		{
			get
			{
				return _applicationInformation;
			}
			set
			{
				_applicationInformation = value;
			}
		}

		public PlatformInformation PlatformInformation
		{
			get
			{
				return _platformInformation;
			}
			set
			{
				_platformInformation = value;
			}
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// The incoming fragment is loaded whole into an XPath document, so both elements can
			// be found regardless of their order.
			XPathDocument document = new XPathDocument(reader);
			XPathNavigator nav = document.CreateNavigator();
			XPathNavigator node = null;
			// read application information
			node = nav.SelectSingleNode("application");
			// A missing element leaves the field as it was: an existing instance keeps its old
			// part, and a fresh one keeps null, which WriteXml then skips.
			if (node != null)
			{
				_applicationInformation = new ApplicationInformation();
				// ReadSubtree gives a reader over just this element, including its own start tag,
				// which is why ApplicationInformation looks for application/name.
				_applicationInformation.ReadXml(node.ReadSubtree());
			}
			// read platform information
			node = nav.SelectSingleNode("platform");
			if (node != null)
			{
				_platformInformation = new PlatformInformation();
				_platformInformation.ReadXml(node.ReadSubtree());
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			// A null part writes nothing, so a record with neither part produces no child
			// elements.
			if (_applicationInformation != null)
				_applicationInformation.WriteXml(writer);
			if (_platformInformation != null)
				_platformInformation.WriteXml(writer);
		}

		#endregion
	}

	public class ApplicationInformation : IXmlSerializable
	{
		private string _name;
		private string _edition;
		private string _version;

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public string Edition
		{
			get
			{
				return _edition;
			}
			set
			{
				_edition = value;
			}
		}

		public string Version
		{
			get
			{
				return _version;
			}
			set
			{
				_version = value;
			}
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			XPathDocument document = new XPathDocument(reader);
			XPathNavigator nav = document.CreateNavigator();
			XPathNavigator node = null;
			// Each value comes from a child of the application element, and an absent child leaves
			// that property unchanged.
			node = nav.SelectSingleNode("application/name");
			if (node != null)
				Name = node.Value;
			node = nav.SelectSingleNode("application/edition");
			if (node != null)
				Edition = node.Value;
			node = nav.SelectSingleNode("application/version");
			if (node != null)
				Version = node.Value;
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("application");
			// Null or empty values are left out instead of being written as empty elements, so
			// reading them back into a new instance yields null.
			if (!string.IsNullOrEmpty(Name))
				writer.WriteElementString("name", Name);
			if (!string.IsNullOrEmpty(Edition))
				writer.WriteElementString("edition", Edition);
			if (!string.IsNullOrEmpty(Version))
				writer.WriteElementString("version", Version);
			writer.WriteEndElement();
		}

		#endregion

		public override string ToString()
		{
			// Null parts format as empty text, so Name Editor, no edition and Version 2.1 give
			// "Editor  2.1", with two spaces.
			return string.Format("{0} {1} {2}", Name, Edition, Version);
		}

	}

	public class PlatformInformation : IXmlSerializable
	{
		private string _name;
		private string _version;

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public string Version
		{
			get
			{
				return _version;
			}
			set
			{
				_version = value;
			}
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			XPathDocument document = new XPathDocument(reader);
			XPathNavigator nav = document.CreateNavigator();
			XPathNavigator node = null;
			// The paths carry the platform prefix because the reader passed in starts at the
			// platform element itself.
			node = nav.SelectSingleNode("platform/name");
			if (node != null)
				Name = node.Value;
			node = nav.SelectSingleNode("platform/version");
			if (node != null)
				Version = node.Value;
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("platform");
			if (!string.IsNullOrEmpty(Name))
				writer.WriteElementString("name", Name);
			if (!string.IsNullOrEmpty(Version))
				writer.WriteElementString("version", Version);
			writer.WriteEndElement();
		}

		#endregion

		public override string ToString()
		{
			return string.Format("{0} {1}", Name, Version);
		}

	}
}
