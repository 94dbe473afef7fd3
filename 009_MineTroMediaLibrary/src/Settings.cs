using MineTro.Utils.Configuration;

namespace MineTro.MediaLibrary
{
	public class Settings : DefaultConfigurationBase
	{
		private static Settings shared;

		static Settings()
		{
			shared = new Settings();
		}

		private Settings()
		{
		}

		/// <summary>
		/// Gets the shared instance of Settings.
		/// </summary>
		/// <value>The shared instance of the settings.</value>
		public static Settings Shared
		{
			get { return shared; }
		}

		/// <summary>
		/// Gets or sets the selected media library index.
		/// </summary>
		/// <value>The index of the selected media library.</value>
		public int SelectedMediaLibraryIndex
		{
			get { return GetValue<int>("SelectedMediaLibraryIndex", 0); }
			set
			{
				SetValue("SelectedMediaLibraryIndex", 0, value); Save();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is category filter collapsed.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is category filter collapsed; otherwise, <c>false</c>.
		/// </value>
		public bool IsCategoryFilterCollapsed
		{
			get { return GetValue<bool>("IsCategoryFilterCollapsed", false); }
			set
			{
				SetValue("IsCategoryFilterCollapsed", false, value);
				Save();
			}
		}
	}
}
