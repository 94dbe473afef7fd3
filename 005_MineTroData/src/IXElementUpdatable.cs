namespace MineTro.Data
{
    using System.Xml.Linq;

    /// <summary>
    /// A value that writes its data into an existing XML element.
    /// </summary>
    public interface IXElementUpdatable
    {
        void Update(XElement element);
    }
}
