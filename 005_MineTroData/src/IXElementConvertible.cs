namespace MineTro.Data
{
    using System.Xml.Linq;

    /// <summary>
    /// A value that writes itself to an XML element and reads itself back from one.
    /// </summary>
    public interface IXElementConvertible
    {
        XElement ToXElement(string name);

        void FromXElement(XElement element);
    }
}
