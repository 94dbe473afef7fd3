using System.Windows.Forms;
using Microsoft.Win32;
using MineTro.Utils;

namespace MineTro.Common
{
	/// <summary>
	/// Holds information about a vendor or distributor of the software application
	/// (name, website and purchase link). The values are read from the registry;
	/// if none are present, default values are used.
	/// </summary>
	public class Distributor
	{
		#region Fields

		private bool isDefault = true;
		private string name;
		private string websiteText;
		private string  websiteUrl;
		private string purchaseUrl;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		private Distributor()
		{
			string keyName = string.Format(@"Software\{0}\{1}", Application.CompanyName, Application.ProductName);
			RegistryKey productKey = Registry.CurrentUser.OpenSubKey(keyName);
			if (productKey == null)
				productKey = Registry.LocalMachine.OpenSubKey(keyName);
			if (productKey != null)
			{
				this.Name = productKey.GetValue("name") as string;
				this.WebsiteText = productKey.GetValue("website_text") as string;
				this.WebsiteUrl = productKey.GetValue("website_url") as string;
				this.PurchaseUrl = productKey.GetValue("purchase_url") as string;
				this.IsDefault = false;
				productKey.Close();
			}
			else
				this.ResetToDefaultValues();
		}

		#endregion

		#region Methods

		public void ResetToDefaultValues()
		{
			this.IsDefault = true;
			this.Name = "MineTro";
			this.WebsiteText = LocalizeStringExtension.Localize("http://www.vendor.example");
			this.WebsiteUrl = "http://www.vendor.example/";
			this.PurchaseUrl = "http://www.vendor.example/Purchases/";
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets a value indicating whether this instance is a default distributor.
		/// </summary>
		/// <value>
		/// 	<see langword="true"/> if this instance is a default distributor; otherwise, <see langword="false"/>.
		/// </value>
		public bool IsDefault
		{
			get { return this.isDefault; }
			private set { this.isDefault = value; }
		}

		public static Distributor Instance
		{
            get { return Singleton<Distributor>.Instance; }
		}

		/// <summary>
		/// Gets the distributor's name.
		/// </summary>
		public string Name
		{
			get { return name; }
			private set { name = value; }
		}

		public string WebsiteText
		{
			get { return this.websiteText; }
			private set { this.websiteText = value; }
		}

		public string WebsiteUrl
		{
			get { return this.websiteUrl; }
			private set { this.websiteUrl = value; }
		}

		public string PurchaseUrl
		{
			get { return this.purchaseUrl; }
			private set { this.purchaseUrl = value; }
		}

		#endregion
	}
}
