/*
 * Builds an XML representation of a user's registration record and writes it to disk. The caller
 * fills the plain get/set properties, then calls ToXml or Save2. ToXml copies each scalar property
 * into a child element of a root "settings" element, using a name taken from StringTable. The Tags
 * array becomes a nested "history" list with one "path" element per entry.
 */
using System.Xml.Linq;
using MineTro;
using MineTro.Utils;
using MineTro.Utils.Logging;

internal class RegistrationRecord
{
	private string m_Identifier;
	private string m_Category;
	private string m_Label;
	private string m_Company;
	private string m_Email;
	private string m_Country;
	private string m_Phone;
	private string m_Address;
	private string m_City;
	private string m_PostalCode;
	private string[] m_Tags;

	public RegistrationRecord()
	{
	}

	public string Identifier
	{
		get { return m_Identifier; }
		set { m_Identifier = value; }
	}

	public string Category
	{
		get { return m_Category; }
		set { m_Category = value; }
	}

	public string Label
	{
		get { return m_Label; }
		set { m_Label = value; }
	}

	public string Company
	{
		get { return m_Company; }
		set { m_Company = value; }
	}

	public string Email
	{
		get { return m_Email; }
		set { m_Email = value; }
	}

	public string Country
	{
		get { return m_Country; }
		set { m_Country = value; }
	}

	public string Phone
	{
		get { return m_Phone; }
		set { m_Phone = value; }
	}

	public string Address
	{
		get { return m_Address; }
		set { m_Address = value; }
	}

	public string City
	{
		get { return m_City; }
		set { m_City = value; }
	}

	public string PostalCode
	{
		get { return m_PostalCode; }
		set { m_PostalCode = value; }
	}

	public string[] Tags
	{
		get { return m_Tags; }
		set { m_Tags = value; }
	}

	/// <summary>
	/// XElement.SetElementValue removes or skips the child when the value is null, so unset
	/// properties leave no element rather than an empty one.
	/// </summary>
	public XElement ToXml()
	{
		XElement e = new XElement("settings");
		e.SetElementValue(StringTable.LookupString(36366), Identifier);
		e.SetElementValue(StringTable.LookupString(36373), Category);
		e.SetElementValue(StringTable.LookupString(36377), Label);
		e.SetElementValue(StringTable.LookupString(36398), Company);
		e.SetElementValue(StringTable.LookupString(36407), Email);
		e.SetElementValue(StringTable.LookupString(36420), Country);
		e.SetElementValue(StringTable.LookupString(36432), Phone);
		e.SetElementValue(StringTable.LookupString(36450), Address);
		e.SetElementValue(StringTable.LookupString(36467), City);
		e.SetElementValue(StringTable.LookupString(36494), PostalCode);
		
		// The "history" block is written only when the IsEmpty extension reports Tags as
		// non-empty. Each tag keeps its array order and is stored in a "location" attribute.
		if (!Tags.IsEmpty())
		{
			XElement history = new XElement("history");
			foreach (string path in Tags)
			{
				XElement epath = new XElement("path");
				epath.SetAttributeValue("location", path);			
				history.Add(epath);
			}
			e.Add(history);
		}
		return e;

	}

	/// <summary>
	/// Rebuilds the XML on every call and saves it as a full XML document, replacing any file
	/// already at filepath.
	/// </summary>
	public void Save2(string filepath)
	{
		ToXml().Save(filepath);
	}
}
