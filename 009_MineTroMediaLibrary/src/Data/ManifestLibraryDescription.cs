/*
 * Describes one downloadable library read from an XML manifest: XmlSerializer maps the raw
 * attributes, and derived, non-serialized values serve display. DisplayName and
 * TranslatedDescription pass the stored text through Localize. DisplayName adds a localized update
 * marker when IsUpdate is set. SizeInMB turns the full install size into whole megabytes.
 */
using System;
using System.Xml.Serialization;

namespace MineTro.MediaLibrary.Data
{
  [XmlRoot(Namespace = "www.minetro.com", ElementName = "library", DataType = "string", IsNullable = true)]
  public class ManifestLibraryDescription
  {
    private string _id;

    private string _name;

    private int _version;

    private string _description;

    private int _elementCount;

    private string _url;

    private string _fullInstallUrl;

    private double _fullInstallSize;

    private bool _isUpdate;

    [XmlAttribute("id")]
    public string Id
    {
      get
      {
        return this._id;
      }
      set
      {
        this._id = value;
      }
    }

    [XmlAttribute("name")]
    public string Name
    {
      get
      {
        return this._name;
      }
      set
      {
        this._name = value;
      }
    }

    [XmlIgnore]
    public string DisplayName
    {
      get
      {
        // Name is localized first. For updates the localized word is appended using the {0} {1}
        // pattern, which puts a space between the two.
        string str = this.Name.Localize();
        if (!this.IsUpdate)
          return str;
        else
          return "{0} {1}".FormatWith(str, "Update".Localize("Part of add-ons dialog. Followed by the version of the library update."));
      }
    }

    [XmlAttribute("version")]
    public int Version
    {
      get
      {
        return this._version;
      }
      set
      {
        this._version = value;
      }
    }

    [XmlAttribute("description")]
    public string Description
    {
      get
      {
        return this._description;
      }
      set
      {
        this._description = value;
      }
    }

    [XmlIgnore]
    public string TranslatedDescription
    {
      get
      {
        if (this.Description == "{Public}")
          return "{Public}".Localize();
        else
          return this.Description.Localize();
      }
    }

    [XmlAttribute("element-count")]
    public int ElementCount
    {
      get
      {
        return this._elementCount;
      }
      set
      {
        this._elementCount = value;
      }
    }

    [XmlAttribute("url")]
    public string Url
    {
      get
      {
        return this._url;
      }
      set
      {
        this._url = value;
      }
    }

    [XmlAttribute("full-install-url")]
    public string FullInstallUrl
    {
      get
      {
        return this._fullInstallUrl;
      }
      set
      {
        this._fullInstallUrl = value;
      }
    }

    [XmlAttribute("full-install-size")]
    public double FullInstallSize
    {
      get
      {
        return this._fullInstallSize;
      }
      set
      {
        this._fullInstallSize = value;
      }
    }

    /// <summary>
    /// Get-only, so XmlSerializer skips it. It divides by 1024 twice and rounds with Math.Round's
    /// default to-even rule: 2,621,440 gives 2.5, which rounds to 2, while 3,670,016 gives 3.5,
    /// which rounds to 4.
    /// </summary>
    public double SizeInMB
    {
      get
      {
        return Math.Round(this.FullInstallSize / 1024.0 / 1024.0, 0);
      }
    }

    /// <summary>
    /// Has no Xml attribute, so XmlSerializer reads and writes it as a child element named IsUpdate
    /// rather than as an attribute.
    /// </summary>
    public bool IsUpdate
    {
      get
      {
        return this._isUpdate;
      }
      set
      {
        this._isUpdate = value;
      }
    }
  }
}
