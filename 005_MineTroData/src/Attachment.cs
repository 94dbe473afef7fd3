namespace MineTro.Data
{
    using System.Xml.Linq;

    /// <summary>
    /// A file embedded in a topic: the id of the resource that holds the file and the name shown
    /// for it. It is stored as the attributes of one element.
    /// </summary>
    public class Attachment
    {
        public Attachment()
        {
        }

        public Attachment(XElement node)
        {
            ResourceID = (string)node.Attribute("ResourceId");
            Alias = (string)node.Attribute("alias");
        }

        public string ResourceID { get; set; }

        public string Alias { get; set; }

        public Attachment Clone()
        {
            return new Attachment { ResourceID = ResourceID, Alias = Alias };
        }

        public XElement WriteAttributes(XElement node)
        {
            node.SetAttributeValue("ResourceId", ResourceID);
            node.SetAttributeValue("alias", Alias);
            return node;
        }
    }
}
