using System;
using System.Xml.Linq;
using MineTro.Data;

namespace MineTro.Data
{
    /// <summary>
    /// A single solid color that can be converted to and from an XElement.
    /// </summary>
    public class SolidColor : IXElementConvertible
    {
        private NMColor internal_color;

        /// <summary>
        /// Create a Solid Color with default values.
        /// </summary>
        public SolidColor()
        {
        }

        /// <summary>
        /// Create a Solid Color with values initialized by the given color
        /// </summary>
        /// <param name="color"></param>
        public SolidColor(NMColor color)
        {
            Color = color;
        }

        /// <summary>
        /// Set actual value of the Color. If you wish to initialize, a SolidColor with color, use the override constructor.
        /// </summary>
        public NMColor Color
        {
            get { return internal_color; }
            private set { internal_color = value; }
        }

        #region XML Formatting

        /// <summary>
        /// Serialize this object to an XElement
        /// </summary>
        /// <returns>A XElement containing all the properties in this class.</returns>
        public XElement ToXElement()
        {
            return ToXElement("solidColor");
        }

        /// <summary>
        /// Serialize this object to an XElement
        /// </summary>
        /// <param name="name">The name of the element</param>
        /// <returns>A XElement containing all the properties in this class.</returns>
        public XElement ToXElement(string name)
        {
            XElement element = new XElement(name);
            element.Add(new XAttribute("Color", Color.StringValue));
            return element;
        }

        /// <summary>
        /// Populate this object with an XElement
        /// </summary>
        /// <param name="element">The element representing a solid color.</param>
        public void FromXElement(XElement element)
        {
            XAttribute color_attribute = element.Attribute("Color");
            string color_string = color_attribute != null ? color_attribute.Value : null;

            NMColor color = new NMColor(color_string);
            Color = color;
        }

        #endregion

        public static implicit operator SolidColor(NMColor color)
        {
            return new SolidColor(color);
        }
    }
}
