using System.Xml.Linq;
using System.Linq;
using System;
using System.Windows.Media;

namespace MineTro.Data
{
    /// <summary>
    ///  Used to represent a simple two-color gradient
    /// </summary>
    public class SimpleGradientFill : IXElementConvertible

    {
        private static SimpleGradientFill _defaultValue;
        private double _angle;
        private NMColor _startColor;
        private NMColor _endColor;

        /// <summary>
        /// Gets the default value.
        /// </summary>
        public static SimpleGradientFill DefaultValue
        {
            get { return _defaultValue; }
            private set { _defaultValue = value; }
        }

        static SimpleGradientFill()
        {
            DefaultValue = new SimpleGradientFill { Angle = 0.0, StartColor = new NMColor("FF797979"), EndColor = new NMColor("FFCCCCCC") };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleGradientFill"/> class.
        /// </summary>
        public SimpleGradientFill()
        {
            Angle = 0;
            StartColor = new NMColor("FF797979");
            EndColor = new NMColor("FFCCCCCC");
        }

        /// <summary>
        /// Gets the angle of the gradient, measured clock-wise and starting from the horizontal axis.
        /// </summary>
        public double Angle
        {
            get { return _angle; }
            set { _angle = value; }
        }

        /// <summary>
        /// Gets or sets the color at the start of the gradient.
        /// </summary>
        public NMColor StartColor
        {
            get { return _startColor; }
            set { _startColor = value; }
        }

        /// <summary>
        /// Gets or sets the color at the end of the gradient.
        /// </summary>
        public NMColor EndColor
        {
            get { return _endColor; }
            set { _endColor = value; }
        }

        /// <summary>
        /// Creates an <see cref="XElement"/> that is equivalent to this object.
        /// </summary>
        /// <returns>The resulting <see cref="XElement"/>.</returns>
        public XElement ToXElement()
        {
            return ToXElement("SimpleGradientFill");
        }

        /// <summary>
        /// Creates an <see cref="XElement"/> that is equivalent to this object, with the specified name.
        /// </summary>
        /// <param name="name">The name of the resulting element.</param>
        /// <returns>The resulting <see cref="XElement"/>.</returns>
        public XElement ToXElement(string name)
        {
            XElement element = new XElement(name);

            if (Angle != DefaultValue.Angle)
                element.Add(new XAttribute("Angle", CorrectAngle(Angle)));

            if (StartColor.StringValue != DefaultValue.StartColor.StringValue)
                element.Add(new XAttribute("ColorStart", StartColor.StringValue));

            if (EndColor.StringValue != DefaultValue.EndColor.StringValue)
                element.Add(new XAttribute("ColorEnd", EndColor.StringValue));

            return element;
        }

        /// <summary>
        /// Populates this object with the values of the specified <see cref="XElement"/>.
        /// </summary>
        /// <param name="element">The element to populate this object with.</param>
        public void FromXElement(XElement element)
        {
            if (element.Attribute("Angle") != null)
                Angle = CorrectAngle((double)XmlHelper.ReadSimpleValue(typeof(double), element.Attribute("Angle").Value));
            if (element.Attribute("ColorStart") != null)
                StartColor = new NMColor(element.Attribute("ColorStart").Value);
            if (element.Attribute("ColorEnd") != null)
                EndColor = new NMColor(element.Attribute("ColorEnd").Value);
        }

        internal SimpleGradientFill Clone()
        {
            var returnValue = new SimpleGradientFill();

            returnValue.Angle = Angle;
            returnValue.StartColor = new NMColor(StartColor.StringValue);
            returnValue.EndColor = new NMColor(EndColor.StringValue);

            return returnValue;
        }

        /// <summary>
        /// Creates a new AdvancedGradientFill from this gradient
        /// </summary>
        public AdvancedGradientFill ToAdvancedGradientFill()
        {
            var details = new AdvancedGradientFill();
            details.Angle = Angle;
            details.Mode = GradientMode.Linear;
            details.ColorStops = new System.Collections.Generic.List<ColorStop>(new[]
            {
                new ColorStop(new NMColor(StartColor.StringValue), 0),
                new ColorStop(new NMColor(EndColor.StringValue), 1),
            });

            return details;
        }

        public static bool IsSimpleGradientFill(AdvancedGradientFill fill)
        {
            if (fill.Mode == GradientMode.Linear && fill.ColorStops.Count == 2)
            {
                var locations = fill.ColorStops.Select(a => a.Location);
                return locations.Contains(1) && locations.Contains(0);
            }
            return false;
        }

        public void FromAdvancedGradientFill(AdvancedGradientFill fill)
        {
            Angle = fill.Angle;
            StartColor = new NMColor(fill.ColorStops.First(a => a.Location == 0).Color.StringValue);
            EndColor = new NMColor(fill.ColorStops.First(a => a.Location == 1).Color.StringValue);
        }

        public static double CorrectAngle(double angle)
        {
            angle = angle % 360;
            if (angle < 0)
            {
                angle = angle + 360;
                return CorrectAngle(angle);
            }

            return angle;
        }
    }
}
