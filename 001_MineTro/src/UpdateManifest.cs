/*
 * Reads update data from an XML string into read-only properties and compares its version numbers
 * with a Version.
 */
using System;
using System.Xml;
using System.Xml.Linq;

internal class UpdateManifest
{
    public UpdateManifest(string content)
    {
        try
        {
            // The version, installer and nextVersion elements (with major, minor and build) are
            // required. Invalid XML, a missing element or a non-integer number all raise an
            // exception that is rethrown below with the raw content. Missing optional elements
            // leave their property at null or 0.
            XElement node = XElement.Parse(content);
            Title = node.Element("version").Value;
            Link = node.Element("installer").Value;
            XElement version = node.Element("nextVersion");
            Major = XmlConvert.ToInt32(version.Element("major").Value);
            Minor = XmlConvert.ToInt32(version.Element("minor").Value);
            Build = XmlConvert.ToInt32(version.Element("build").Value);
            XElement el = node.Element("minimumVersion");
            if (el != null) ReleaseNotes = el.Value;
            el = node.Element("NextVersionOrder");
            if (el != null) Revision = XmlConvert.ToInt32(el.Value);
            el = node.Element("NextVersionInstallerAddress");
            if(el != null) Channel = el.Value;
        }
        catch (Exception e)
        {
            throw new ApplicationException("Error loading version information from installer data:" + content, e);
        }
    }

    public string Title { get; private set; }
    public string Link { get; private set; }
    public int Revision { get; private set; }
    public string ReleaseNotes { get; private set; }
    public string Channel { get; private set; }
    public int Major { get; private set; }
    public int Minor { get; private set; }
    public int Build { get; private set; }

    /// <summary>
    /// Returns true if and only if this version is greater than the given one.
    /// </summary>
    public bool IsNewerThan(Version other)
    {
        // Compares Major, then Minor, then Build, and does not use Revision. For example, 2.1.0
        // against 2.0.9 gives true because Minor 1 > 0, and equal versions give false.
        if (Major != other.Major) return Major > other.Major;
        if (Minor != other.Minor) return Minor > other.Minor;
        return Build > other.Build;
    }
}
