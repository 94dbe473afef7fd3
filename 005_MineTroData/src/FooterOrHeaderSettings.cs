/*
 * Holds a page header or footer: three text parts, a font, an image resource ID, an image
 * position, and a flag for document-based or page-based placement. Each value is stored through
 * the base class under a key registered in the static constructor. SaveToXml writes the values as
 * simple child elements of a given element. ReadFromXml finds those children by tag name and sets
 * the properties back through their setters, so the tag names in both methods must match. The
 * image resource ID is not written and is set to null on every read.
 */
using System.Xml;

using MineTro.Extensibility;

namespace MineTro.Data
{
  public class FooterOrHeaderSettings:AttachedBaseObject
  {
    #region properties

    /// <summary>
    /// Left part property identified by its name.
    /// </summary>
    public static AttachedProperty LeftPartProperty;
    /// <summary>
    /// Center part property identified by its name.
    /// </summary>
    public static AttachedProperty CenterPartProperty;
    /// <summary>
    /// Right part property identified by its name.
    /// </summary>
    public static AttachedProperty RightPartProperty;
    /// <summary>
    /// Font property identified by its name.
    /// </summary>
    public static AttachedProperty FontProperty;
    /// <summary>
    /// Image resource ID property identified by its name.
    /// </summary>
    public static AttachedProperty ImageResourceIDProperty;
    /// <summary>
    /// Image position property identified by its name.
    /// </summary>
    public static AttachedProperty ImagePositionProperty;
    /// <summary>
    /// Attached property that refers to whether the footer/header
    /// is document based or page based.
    /// </summary>
    private static AttachedProperty IsDocumentBasedProperty;

    #endregion

    /// <summary>
    /// The undo source and store go straight to the base class, which every getter and setter here
    /// uses.
    /// </summary>
    public FooterOrHeaderSettings(MineTro.Utils.IUndoSource undoSource,XmlBackedDictionary store) : base(undoSource, store)
    {
    }

    /// <summary>
    /// Left part of the footer/header.
    /// </summary>
    public string LeftPart
    {
      get
      {
        return GetValue<string>(LeftPartProperty);
      }
      set
      {
        SetValue<string>(LeftPartProperty, value);
      }
    }

    /// <summary>
    /// Center part of the footer/header.
    /// </summary>
    public string CenterPart
    {
      get
      {
        return GetValue<string>(CenterPartProperty);
      }
      set
      {
        SetValue<string>(CenterPartProperty, value);
      }
    }

    /// <summary>
    /// Right part of the footer/header.
    /// </summary>
    public string RightPart
    {
      get
      {
        return GetValue<string>(RightPartProperty);
      }
      set
      {
        SetValue<string>(RightPartProperty, value);
      }
    }

    /// <summary>
    /// Font to use when writing out the footer/header.
    /// </summary>
    public NMFont Font
    {
      get
      {
        return GetValue<NMFont>(FontProperty);
      }
      set
      {
        SetValue<NMFont>(FontProperty, value);
      }
    }

    /// <summary>
    /// ID of the resource used as the footer image.
    /// </summary>
    public string ImageResourceID
    {
      get
      {
        return GetValue<string>(ImageResourceIDProperty);
      }
      set
      {
        SetValue<string>(ImageResourceIDProperty, value);
      }
    }

    /// <summary>
    /// Where on the footer line to place the image.
    /// </summary>
    public HeaderFooterImagePosition ImagePosition
    {
      get
      {
        return GetValue<HeaderFooterImagePosition>(ImagePositionProperty);
      }
      set
      {
        SetValue<HeaderFooterImagePosition>(ImagePositionProperty, value);
      }
    }

    /// <summary>
    /// If true, the footer/header is placed on the document itself, else its placed on the page model.
    /// </summary>
    public bool IsDocumentBased
    {
      get
      {
        return GetValue<bool>(IsDocumentBasedProperty);
      }
      set
      {
        SetValue<bool>(IsDocumentBasedProperty, value);
      }
    }

    #region xml members

    /// <summary>
    /// Creates an xml element used during the saving of an element.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="elementName"></param>
    /// <param name="innerText"></param>
    /// <returns></returns>
    private XmlElement CreateSimpleElement(XmlDocument doc, string elementName, string innerText)
    {
      // The element comes from the given document so it can be appended there; setting InnerText
      // stores the string as a text node, with markup characters escaped.
      XmlElement element = doc.CreateElement(elementName);
      element.InnerText = innerText;
      return element;
    }

    public void SaveToXml(System.Xml.XmlElement element)
    {
      // New nodes must be created by the target element's own document, otherwise AppendChild
      // throws.
      XmlDocument doc = element.OwnerDocument;
      XmlNode leftPartElement = element.AppendChild(CreateSimpleElement(doc, "LeftPart", LeftPart));
      XmlNode centerPartElement = element.AppendChild(CreateSimpleElement(doc, "CenterPart", CenterPart));
      element.AppendChild(CreateSimpleElement(doc, "RightPart", RightPart));
      // Only the font's Name is written, so Font must be non-null; ReadFromXml rebuilds the font
      // by passing this string to the NMFont constructor.
      element.AppendChild(CreateSimpleElement(doc, "Font", Font.Name));
      // The enum is written by its name, for example Left for the registered default, and the bool
      // as True or False.
      element.AppendChild(CreateSimpleElement(doc, "ImagePosition", ImagePosition.ToString()));
      element.AppendChild(CreateSimpleElement(doc, "IsDocumentBasedProperty", IsDocumentBased.ToString()));
    }

    public void ReadFromXml(System.Xml.XmlElement element)
    {
      // Each value comes from the first descendant with that tag; if a tag is absent the list
      // index yields null and reading InnerText throws, so the element must hold every tag
      // SaveToXml writes.
      LeftPart = element.GetElementsByTagName("LeftPart")[0].InnerText;
      CenterPart = element.GetElementsByTagName("CenterPart")[0].InnerText;
      RightPart = element.GetElementsByTagName("RightPart")[0].InnerText;
      Font = new NMFont(element.GetElementsByTagName("Font")[0].InnerText);
      // ImageResourceID has no saved element, so every read leaves it null.
      ImageResourceID=null;
      // XmlHelper.ReadSimpleValue turns the saved text into the requested type but returns it as
      // object, hence the cast.
      ImagePosition = (HeaderFooterImagePosition)XmlHelper.ReadSimpleValue(typeof(HeaderFooterImagePosition), element.GetElementsByTagName("ImagePosition")[0].InnerText);
      IsDocumentBased = (bool)XmlHelper.ReadSimpleValue(typeof(bool), element.GetElementsByTagName("IsDocumentBasedProperty")[0].InnerText);
    }

    #endregion

    //Static constructor

    static FooterOrHeaderSettings()
    {
      // Runs once before the type is first used; Font, ImagePosition and IsDocumentBased get
      // metadata holding "Arial, 12 px", Left and false, while the other four are registered
      // without metadata.
      LeftPartProperty = MineTro.Extensibility.AttachedProperty.RegisterProperty("LeftPart", "FooterOrHeaderSettings", typeof(string));
      CenterPartProperty = MineTro.Extensibility.AttachedProperty.RegisterProperty("CenterPart", "FooterOrHeaderSettings", typeof(string));
      RightPartProperty = MineTro.Extensibility.AttachedProperty.RegisterProperty("RightPart", "FooterOrHeaderSettings", typeof(string));
      FontProperty = MineTro.Extensibility.AttachedProperty.RegisterProperty("Font", "FooterOrHeaderSettings", typeof(NMFont), new AttachedPropertyMetadata(new NMFont("Arial, 12 px")));
      ImageResourceIDProperty = MineTro.Extensibility.AttachedProperty.RegisterProperty("ImageResourceID", "FooterOrHeaderSettings", typeof(string));
      ImagePositionProperty = MineTro.Extensibility.AttachedProperty.RegisterProperty("ImagePosition", "FooterOrHeaderSettings", typeof(HeaderFooterImagePosition), new AttachedPropertyMetadata(HeaderFooterImagePosition.Left));
      // This registered name ends in Property and matches the XML tag used by SaveToXml and
      // ReadFromXml.
      IsDocumentBasedProperty = MineTro.Extensibility.AttachedProperty.RegisterProperty("IsDocumentBasedProperty", "FooterOrHeaderSettings", typeof(bool), new AttachedPropertyMetadata(false));
    }
  }
}
