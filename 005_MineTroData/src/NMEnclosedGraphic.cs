using System.Xml;
using System.Xml.XPath;
using MineTro.Data.Utils;

namespace MineTro.Data
{
	/// <summary>
	/// A graphic placed inside a branch beside its text, such as the outline number. It links the
	/// graphic back to itself and to the branch that holds it.
	/// </summary>
	public class NMEnclosedGraphic
	{
		private NMGraphic _graphic;
		private NMMapBranch _branch;

		public NMEnclosedGraphic()
		{
		}

		public NMEnclosedGraphic(NMGraphic graphic)
		{
			Graphic = graphic;
		}

		public NMGraphic Graphic
		{
			get { return _graphic; }
			set
			{
				if (_graphic != null)
					_graphic.EnclosedGraphic = null;
				_graphic = value;
				if (_graphic != null)
				{
					_graphic.EnclosedGraphic = this;
					_graphic.Branch = _branch;
				}
			}
		}

		public NMMapBranch Branch
		{
			get { return _branch; }
			set
			{
				_branch = value;
				if (_graphic != null)
					_graphic.Branch = value;
			}
		}

		public bool IsOutlineNumber { get; set; }

		public string Name { get; set; }

		public string Path { get; set; }

		public bool IsVisible
		{
			get { return _graphic != null && _graphic.IsVisible(); }
		}

		public void ReadXml(XmlReader reader)
		{
			XPathNavigator navigator = new XPathDocument(reader).CreateNavigator();
			XPathNavigator node = navigator.SelectSingleNode("NMEnclosedGraphic/isOutlineNumber");
			if (node != null)
				IsOutlineNumber = NMXmlHelper.ReadBoolean(node.ReadSubtree());
			node = navigator.SelectSingleNode("NMEnclosedGraphic/name");
			if (node != null)
				Name = node.Value;
			node = navigator.SelectSingleNode("NMEnclosedGraphic/path");
			if (node != null)
				Path = node.Value;
			node = navigator.SelectSingleNode("NMEnclosedGraphic/graphic/NMGraphic");
			if (node != null)
				Graphic = NMGraphic.InitFromXml(node.ReadSubtree());
		}

		public void WriteXml(XmlWriter writer, string elementName)
		{
			writer.WriteStartElement(elementName);
			writer.WriteStartElement("NMEnclosedGraphic");
			NMXmlHelper.WriteBoolean(writer, "isOutlineNumber", IsOutlineNumber);
			NMXmlHelper.WriteString(writer, "name", Name);
			NMXmlHelper.WriteString(writer, "path", Path);
			if (_graphic != null)
				_graphic.WriteXml(writer, "graphic");
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}
