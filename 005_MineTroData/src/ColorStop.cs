/*
 * Holds one gradient stop, a color at a position along the gradient, and converts it to and from
 * an XML element carrying Location and Color attributes. Gradient fills build their stop lists
 * from these and compare them element by element through Equals.
 */
using System.Xml.Linq;
using System;

namespace MineTro.Data
{
    public class ColorStop : IXElementConvertible
    {
        private double _location;
        private NMColor _color;

        public ColorStop() { }

        public ColorStop(NMColor color, double location)
        {
            Location = location;
            Color = color;
        }

        public double Location { get => _location; set => _location = value; }
        public NMColor Color { get => _color; set => _color = value; }

        public XElement ToXElement()
        {
            return ToXElement("ColorStop");
        }

        public XElement ToXElement(string name)
        {
            XElement element = new XElement(name);
            // Both attributes are always written, even for a default stop at location 0.
            element.Add(new XAttribute("Location", Location));
            element.Add(new XAttribute("Color", Color.StringValue));
            return element;
        }

        public void FromXElement(XElement element)
        {
            // A missing Color attribute passes null to NMColor, while Location must be present for
            // parsing to succeed.
            Color = new NMColor(element.Attribute("Color")?.Value);
            Location = (double)XmlHelper.ReadSimpleValue(typeof(double), element.Attribute("Location").Value);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ColorStop;
            if (other == null)
                return false;

            // Locations must match exactly, and colors are matched by their string form, so two
            // stops at 0.5 with "FF797979" are equal.
            if (other.Location == this.Location)
                return other.Color.StringValue == this.Color.StringValue;

            return false;
        }

        public override int GetHashCode()
        {
            return Location.GetHashCode() ^ Color.GetHashCode();
        }
    }
}
