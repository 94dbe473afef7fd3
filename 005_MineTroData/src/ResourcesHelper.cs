using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace MineTro.Data
{
	/// <summary>
	/// Carries resources inside the XML copies of graphics, branches and maps: each one is written
	/// as a resource element with its name and its data in base64, and is added back to a
	/// resource provider, which may store it under another name.
	/// </summary>
	internal static class ResourcesHelper
	{
		public static void WriteXml(XmlWriter writer, string name, IResourceProvider provider)
		{
			WriteXml(writer, new[] { name }, provider);
		}

		public static void WriteXml(XmlWriter writer, IEnumerable<string> names, IResourceProvider provider)
		{
			foreach (string name in names)
			{
				byte[] data = string.IsNullOrEmpty(name) ? null : provider.LoadData(name);
				if (data == null)
					continue;
				writer.WriteStartElement("resource");
				writer.WriteElementString("name", name);
				writer.WriteElementString("data", Convert.ToBase64String(data));
				writer.WriteEndElement();
			}
		}

		/// <summary>Adds the resources in the given XML to the provider and returns, for each
		/// resource name, the name it is stored under now.</summary>
		public static Dictionary<string, string> FillFromXml(string xml, IResourceProvider provider)
		{
			var names = new Dictionary<string, string>();
			var settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment };
			using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
			{
				while (reader.ReadToFollowing("resource"))
				{
					XmlReader resource = reader.ReadSubtree();
					resource.ReadToFollowing("name");
					string name = resource.ReadElementContentAsString();
					if (resource.Name != "data")
						resource.ReadToFollowing("data");
					byte[] data = Convert.FromBase64String(resource.ReadElementContentAsString());
					names[name] = provider.AddData(name, data);
					resource.Close();
				}
			}
			return names;
		}
	}
}
