using System;
using System.IO;
using System.Xml;

internal class XmlConfig : IDisposable
{
private XmlDocument xml;
private string openFilename;
private bool bCleanBeforeSave = false;
private bool bAutoSave = true;
public XmlConfig()
{
xml = new XmlDocument();
LoadXmlText("<configuration />");
}

public XmlConfig(string filename, bool blank)
{
xml = new XmlDocument();
LoadFile(filename, blank);
}

public bool ValidateDocument(bool bQuiet)
{
var oSettings = Settings;
if (!oSettings.Validate())
{
if (!bQuiet) throw new Exception("MineTro.Utils.IO: Xml Validation Failed");
return false;
}

return true;
}

public void CleanDocument()
{
var oSetting = this.Settings;
oSetting.Clean();
}

/// <summary>
/// Gets or sets a value indicating whether the settings are cleaned before saving.
/// </summary>
/// <value><c>true</c> if the settings are cleaned before saving; otherwise, <c>false</c>.</value>
public bool CleanBeforeSave { get { return bCleanBeforeSave; } set { bCleanBeforeSave = value; } }

/// <summary>
/// Gets or sets a value indicating whether [automatic save].
/// </summary>
/// <value><c>true</c> if [automatic save]; otherwise, <c>false</c>.</value>
public bool AutoSave { get { return bAutoSave; } set { bAutoSave = value; } }

public void Dispose()
{
if (AutoSave)
{
Save();
}
}

public void LoadFile(string filename, bool blank)
{
if (AutoSave)
{
Save();
}

try
{
xml.Load(filename);
}
catch
{
if (!blank) throw new Exception("Failed to read xml file");
xml.LoadXml("<configuration />");
SaveAs(filename);
}

ValidateDocument(false);
this.openFilename = filename;
}
public void OpenFile(string filename) { LoadFile(filename, false); }

public void LoadXmlText(string xmlblank)
{
if (AutoSave)
{
Save();
}

xml.LoadXml(xmlblank);
this.openFilename = null;
ValidateDocument(false);
}

public void LoadFormattedXml(string content)
{
if (AutoSave)
{
Save();
}

LoadXmlText(string.Format("<configuration>{0}</configuration>", content));
}

public void SaveAs(string filename)
{
ValidateDocument(false);
if (CleanBeforeSave) CleanDocument();
xml.Save(filename);
this.openFilename = filename;
}

public void SaveTo(Stream fileStream)
{
ValidateDocument(false);
if (CleanBeforeSave) CleanDocument();
xml.Save(fileStream);
}

public bool Save()
{
if (this.openFilename == null) return false;
SaveAs(this.openFilename);
return true;
}

public bool Reload()
{
if (this.openFilename == null) return false;
OpenFile(this.openFilename);
return true;
}

public MineTro.Utils.Configuration.ConfigSetting Settings
{
get
{
return new MineTro.Utils.Configuration.ConfigSetting(xml.DocumentElement);
}
}
}
