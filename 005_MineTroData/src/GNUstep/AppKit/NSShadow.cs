/*
 * Holds a shadow's blur radius, color and offset and moves them to and from XML. The setter and
 * getter methods and the properties all read and write the same three backing fields, so either
 * form can be used. ReadXml picks the three values out of child elements by name, and WriteXml
 * writes them under one wrapper element.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using MineTro.Data.Utils;
using GNUstep.Foundation;
using System.Drawing;

namespace GNUstep.AppKit
{
  [Serializable()]
  public class NSShadow
  {
    private float _blurRadius;
    private Color _color;
    private SizeF _offset;

    public NSShadow() { }

    public virtual void SetShadowBlurRadius(float _val)
    {
      BlurRadius = _val;
    }

    public virtual void SetShadowOffset(SizeF _offset)
    {
      Offset = _offset;
    }

    public virtual void SetShadowColor(Color color)
    {
      Color = color;
    }

    public virtual SizeF ShadowOffset()
    {
      return Offset;
    }

    public virtual float ShadowBlurRadius()
    {
      return BlurRadius; 
    }

    public virtual Color ShadowColor()
    {
      return Color;
    }

    public float BlurRadius
    {
      get { return _blurRadius; }
      set { _blurRadius = value; }
    }

    public Color Color
    {
      get { return _color; }
      set { _color = value; }
    }

    public SizeF Offset
    {
      get { return _offset; }
      set { _offset = value; }
    }

    /// <summary>
    /// Scans every remaining node of the reader and skips elements with any other name. A value
    /// absent from the input leaves its field as it was.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
      while (reader.Read())
      {
        if (reader.Name == "shadowBlurRadius")
          BlurRadius = reader.ReadElementContentAsFloat();
        if (reader.Name == "shadowColor")
          Color = NMXmlHelper.ReadColorElement(reader.ReadSubtree());
        if (reader.Name == "shadowOffset")
          Offset = NMXmlHelper.ReadSizeF(reader.ReadSubtree());
      }
    }

    /// <summary>
    /// The child element names match the ones ReadXml looks for. ReadXml never checks the wrapper
    /// element's name.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
      writer.WriteStartElement("NSRadius");
      NMXmlHelper.WriteFloat(writer, "shadowBlurRadius", BlurRadius);
      NMXmlHelper.WriteNSColor(writer, "shadowColor", Color);
      NMXmlHelper.WriteSizeF(writer, "shadowOffset", Offset);
      writer.WriteEndElement();
    }
  }
}
