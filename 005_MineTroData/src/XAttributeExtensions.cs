namespace MineTro
{
    using System.Xml.Linq;

    /// <summary>
    /// Reads optional XML attributes.
    /// </summary>
    public static class XAttributeExtensions
    {
        /// <summary>
        /// The attribute's value, or null when the attribute is missing.
        /// </summary>
        public static string GetValue(this XAttribute attribute)
        {
            return attribute != null ? attribute.Value : null;
        }
    }
}
