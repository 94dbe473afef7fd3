using System.Xml.Linq;
using System.Linq;
using System;
using System.Collections.Generic;

namespace MineTro.Data
{
    /// <summary>
    ///  Used to represent a gradient made of any number of color stops
    /// </summary>
    public class AdvancedGradientFill : IXElementConvertible

    {
        private static AdvancedGradientFill _defaultValue;
        private double _angle;
        private GradientMode _mode;
        private List<ColorStop> _colorStops;

        /// <summary>
        /// Gets the default value.
        /// </summary>
        public static AdvancedGradientFill DefaultValue
        {
            get { return _defaultValue; }
            private set { _defaultValue = value; }
        }

        static AdvancedGradientFill()
        {
            DefaultValue = new AdvancedGradientFill { Angle = 0.0, Mode = GradientMode.Linear, ColorStops = new List<ColorStop>(new[]{
                new ColorStop(new NMColor("FF797979"), 0),
                new ColorStop(new NMColor("FFCCCCCC"), 1),
            })
            };
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedGradientFill"/> class.
        /// </summary>
        public AdvancedGradientFill()
        {
            Angle = 0;
            Mode = GradientMode.Linear;
            ColorStops = new List<ColorStop>(new[]{
                new ColorStop(new NMColor("FF797979"), 0),
                new ColorStop(new NMColor("FFCCCCCC"), 1),
            });
        }

        /// <summary>
        /// Gets the angle of the gradient, measured clock-wise and starting from the horizontal axis.
        /// </summary>
        public double Angle
        {
            get { return _angle; }
            set { _angle = value; }
        }

        public GradientMode Mode { get => _mode; set => _mode = value; }

        public List<ColorStop> ColorStops
        {
            get => _colorStops;
            set => _colorStops = value;
        }

        /// <summary>
        /// Creates an <see cref="XElement"/> that is equivalent to this object.
        /// </summary>
        /// <returns>The resulting <see cref="XElement"/>.</returns>
        public XElement ToXElement()
        {
            return ToXElement("AdvancedGradientFill");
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
                element.Add(new XAttribute("Angle", SimpleGradientFill.CorrectAngle(Angle)));

            if (Mode != DefaultValue.Mode)
                element.Add(new XAttribute("Mode", Mode));

            if (!CompareColorStops(ColorStops, DefaultValue.ColorStops))
            {
                XElement colors = new XElement("ColorStops");
                foreach(ColorStop c in ColorStops)
                {
                    colors.Add(c.ToXElement());
                }
                element.Add(colors);
            }
            return element;
        }

        /// <summary>
        /// Populates this object with the values of the specified <see cref="XElement"/>.
        /// </summary>
        /// <param name="element">The element to populate this object with.</param>
        public void FromXElement(XElement element)
        {
            if (element.Attribute("Angle") != null)
                Angle = SimpleGradientFill.CorrectAngle((double)XmlHelper.ReadSimpleValue(typeof(double), element.Attribute("Angle").Value));
            if (element.Attribute("Mode") != null)
            {
                if (string.Compare(element.Attribute("Mode").Value, GradientMode.Radial.ToString(), true) == 0)
                {
                    Mode = GradientMode.Radial;
                }
            }
            if(element.Element("ColorStops") != null)
            {
                ColorStops = new List<ColorStop>();
                var stopsElement = element.Element("ColorStops");
                if(stopsElement != null)
                {
                    foreach (XElement e in stopsElement.Elements("ColorStop"))
                    {
                        var colorStop = new ColorStop();
                        colorStop.FromXElement(e);
                        ColorStops.Add(colorStop);
                    }
                }
            }
        }

        public AdvancedGradientFill Clone()
        {
            var returnValue = new AdvancedGradientFill();
            returnValue.FromXElement(ToXElement());
            return returnValue;
        }

        public override bool Equals(object obj)
        {
            AdvancedGradientFill other = obj as AdvancedGradientFill;
            if (other != null)
            {
                if (other.Angle == this.Angle)
                {
                    if(other.Mode == this.Mode)
                        return CompareColorStops(other.ColorStops, ColorStops);
                }
            }

            return false;
        }
        public override int GetHashCode()
        {
            return Angle.GetHashCode() ^ Mode.GetHashCode() ^ this.ColorStops.Count.GetHashCode();
        }

        private bool CompareColorStops(List<ColorStop> source, List<ColorStop> target)
        {
            if (source.Count == target.Count)
            {
                for (int i = 0; i < source.Count; i++)
                {
                    if (!source[i].Equals(target[i]))
                        return false;
                }
                return true;
            }
            return false;
        }
    }
}
