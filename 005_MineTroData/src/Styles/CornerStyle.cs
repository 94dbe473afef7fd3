/*
 * Holds a topic's corner shape and rounding amount, which start as Square and 5.0, and round-trips
 * them through an XML element with Type and Amount attributes. FromXElement overwrites only the
 * values whose attribute is present, so missing attributes keep whatever the instance already
 * holds.
 */
using System;
using System.Xml.Linq;

namespace MineTro.Data.Styles
{
	/// <summary>
	/// Describes the corner shape of a topic and how much its corners are rounded.
	/// </summary>
	public class CornerStyle : IXElementConvertible
	{
		private CornerType _cornerType;
		private double _amount;

		public CornerType CornerType
		{
			get { return _cornerType; }
			set {_cornerType = value;}
		}

		public double Amount
		{
			get { return _amount; }
			set { _amount = value; }
		}

		public CornerStyle()
		{
			CornerType = CornerType.Square;
			Amount = 5.0f;
		}

		public XElement ToXElement()
		{
			return ToXElement("CornerStyle");
		}

		public XElement ToXElement(string name)
		{
			XElement root = new XElement(name);
			root.Add(new XAttribute("Type", CornerType.ToString()));
			root.Add(new XAttribute("Amount", Amount));
			return root;
		}

		/// <summary>
		/// Enum.Parse throws when the Type text is not a CornerType member name.
		/// </summary>
		public void FromXElement(XElement element)
		{
			if (element.Attribute("Type") != null)
			{
				CornerType = (CornerType)Enum.Parse(typeof(CornerType), element.Attribute("Type").Value);
			}
			if (element.Attribute("Amount") != null)
			{
				Amount = (double)XmlHelper.ReadSimpleValue(typeof(double), element.Attribute("Amount").Value);
			}
		}

		/// <summary>
		/// Copies both values into a fresh instance, so later edits to either object do not affect
		/// the other.
		/// </summary>
		public CornerStyle Clone()
		{
			CornerStyle c = new CornerStyle();
			c.CornerType = CornerType;
			c.Amount = Amount;

			return c;
		}
	}
}
