/*
 * Captures and serializes diagnostic details about the running program and the operating system.
 * CreateInstance takes a snapshot from assembly data and the shared Context flags. The
 * IXmlSerializable members pass reading and writing on to the application and platform parts.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using MineTro.Utils;
using Environment = System.Environment;

namespace MineTro.Common
{
	/// <summary>
	/// Diagnostics relating to current program.
	/// </summary>
	public class ProgramInformation : IXmlSerializable
	{
		private ApplicationInformation	_application;
		private PlatformInformation		_platform;

		public static ProgramInformation CreateInstance()
		{
			ProgramInformation info = new ProgramInformation();

			info.ApplicationInformation					= new ApplicationInformation();
			// The product version id "0" is stored as null.
			info.ApplicationInformation.ProductVersionId= AppInfo.MineTroProductVersionId == "0" ? null : AppInfo.MineTroProductVersionId;
			info.ApplicationInformation.Name			= AppInfo.AssemblyTitle;
			info.ApplicationInformation.Version			= AppInfo.AssemblyVersion.ToString();

            Context ctx = Context.Instance;

			// The edition precedence is platinum, then pro, then express. The Viewer suffix takes
			// priority over Not Activated, so an unlicensed pro viewer gives "Pro Edition
			// (Viewer)" and a licensed non-viewer gets no suffix.
			string editionText = ctx.IsPlatinumEdition ? "Platinum Edition" :
				(ctx.IsProEdition ? "Pro Edition" : "Express Edition");
			if (ctx.IsViewer)
				editionText += " (Viewer)";
			else if (!ctx.IsLicensed)
				editionText += " (Not Activated)";
			info.ApplicationInformation.Edition = editionText;

			info.PlatformInformation					= new PlatformInformation();
			info.PlatformInformation.Name				= Environment.OSVersion.Platform.ToString();
			info.PlatformInformation.Version			= Environment.OSVersion.Version.ToString();

			return info;
		}

		public ApplicationInformation ApplicationInformation
		{
			get { return this._application; }
			set { this._application = value; }
		}

		public PlatformInformation PlatformInformation
		{
			get { return this._platform; }
			set { this._platform = value; }
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// Loads the whole remaining input into an XPathDocument and takes the first AppInfo
			// and PlatformInfo elements at any depth. A missing element leaves that field
			// unchanged.
			XPathNavigator		navigator		= new XPathDocument(reader).CreateNavigator();

			XPathNavigator		appNode			= navigator.SelectSingleNode("//AppInfo");
			if (appNode != null)
			{
				_application = new ApplicationInformation();
				_application.ReadXml(appNode.ReadSubtree());
			}

			XPathNavigator		platformNode	= navigator.SelectSingleNode("//PlatformInfo");
			if (platformNode != null)
			{
				_platform = new PlatformInformation();
				_platform.ReadXml(platformNode.ReadSubtree());
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			// Null parts are skipped. The application part is written before the platform part.
			if (this._application != null)
				this._application.WriteXml(writer);

			if (this._platform != null)
				this._platform.WriteXml(writer);
		}

		#endregion
	}
}
