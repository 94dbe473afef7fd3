using System.Drawing;
using System.Configuration;
using MineTro.Utils;
using MineTro.Utils.Configuration;

namespace MineTro.GUI.ImportExports
{
    /// <summary>
    /// Configuration values stored in a user setting file.
    /// </summary>
    /// <remarks>
    /// This is an alternative to the WinForms/UIGen Settings class.
    /// </remarks>
    public class ImportExportSettings : DefaultConfigurationBase
    {
        #region Constructor

        /// <summary>
        /// Private constructor. (Singleton Pattern)
        /// </summary>
        private ImportExportSettings() { }

        #endregion

        #region Instance

        /// <summary>
        /// Gets an instance to the shared instance of <see cref="ImportExportSettings"/>.
        /// </summary>
        /// <value>The shared instance of <see cref="ImportExportSettings"/>.</value>
        public static ImportExportSettings Shared
        {
            get { return Singleton<ImportExportSettings>.Instance; }
        }
        #endregion

        #region Instance Methods

        /// <summary>
        /// Gets or sets the JpgExportDialogBounds.
        /// </summary>
        /// <value>The size of the Jpg export dialog.</value>
        public Rectangle JpgExportDialogBounds
        {
            get { return GetValue<Rectangle>("JpgExportDialogBounds"); }
            set
            {
                if (value != JpgExportDialogBounds)
                    SetValue("JpgExportDialogBounds", value);
            }
        }

        /// <summary>
        /// Gets or sets the JpgExportQuality.
        /// </summary>
        /// <value>The Jpg export quality. The default is 70.</value>
        public int JpgExportQuality
        {
            get { return GetValue<int>("JpgExportQuality", 70); }
            set
            {
                if (JpgExportQuality != value)
                    SetValue("JpgExportQuality", 70, value);
            }
        }
        #endregion
    }
}
