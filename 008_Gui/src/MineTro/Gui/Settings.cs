using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using MineTro.Data;
using MineTro.Utils.Configuration;
using MineTro.Utils.IO;

namespace MineTro.Gui
{
    /// <summary>
    /// We use this class to store the application's user settings.
    /// </summary>
    public partial class Settings : DefaultConfigurationBase
    {
        #region Private Members

        static Settings m_shared;

        #endregion

        #region Constructor/Destructors

        static Settings()
        {
            m_shared = new Settings();
        }

        private Settings()
        {
        }

        /// <summary>
        /// Gets the settings which shared by application.
        /// </summary>
        public static Settings Shared
        {
            get { return m_shared; }
        }

        #endregion

        #region Text Tools

        private const string CustomDefaultThemeKey = "CustomDefaultThemeKey";

        /// <summary>
        /// Occurs when Custom Default Theme Id changed
        /// </summary>
        public event EventHandler CustomDefaultThemeIdChanged;

        /// <summary>
        /// Gets or sets Custom Default Theme Id
        /// </summary>
        public string CustomDefaultThemeId
        {
            get { return GetValue<string>(CustomDefaultThemeKey, null); }
            set
            {
                SetValue<string>(CustomDefaultThemeKey, value);
                Save();
                CustomDefaultThemeIdChanged.RaiseEvent(this, EventArgs.Empty);
            }
        }

        private const string FavoriteThemesKey = "FavoriteThemesKey";

        private const char FavoriteSplitter = ';';

        /// <summary>
        /// Occurs when favorite theme list changed
        /// </summary>
        public event EventHandler FavoriteThemesChanged;

        /// <summary>
        /// Gets or sets favorite theme ids.
        /// </summary>
        public string[] FavoriteThemeIds
        {
            get
            {
                return GetValue<string>(FavoriteThemesKey, null)?.Split(FavoriteSplitter) ?? new string[0];
            }
            set
            {
                var combineString = string.Join(FavoriteSplitter.ToString(), value);
                SetValue(FavoriteThemesKey, combineString);
                Save();
                FavoriteThemesChanged.RaiseEvent(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Information popups

        /// <summary>
        /// Gets or sets whether to show a warning message when opening links.
        /// </summary>
        public bool ShowWarningMessageWhenOpeningLinks
        {
            get
            {
                return GetValue<bool>("ShowWarningMessageWhenOpeningLinks", true);
            }
            set
            {
                SetValue("ShowWarningMessageWhenOpeningLinks", true, value);
                Save();
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets whether to print background.
        /// </summary>
        public bool PrintMapBackground
        {
            get
            {
                return GetValue<bool>("PrintMapBackground", false);
            }
            set
            {
                SetValue("PrintMapBackground", false, value);
            }
        }

        /// <summary>
        /// Hide topic node text (for testing scale)
        /// </summary>
        public bool HideTopicNodeText
        {
            get
            {
                return GetValue<bool>("HideTopicNodeText", false);
            }
            set
            {
                SetValue("HideTopicNodeText", false, value);
            }
        }

        /// <summary>
        /// Gets or sets value indicate whether to enable spell check
        /// </summary>
        public bool EnableSpellCheck
        {
            get
            {
                return GetValue<bool>("EnableSpellCheck", true);
            }
            set
            {
                SetValue("EnableSpellCheck", true, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the side panel tab that was open last.
        /// </summary>
        public string LastSelectedTab
        {
            get { return GetValue<string>("LastSelectedTab", null); }
            set { SetValue("LastSelectedTab", null, value); }
        }

        /// <summary>
        /// Gets or sets the width of the side panel; NaN until the user has set one.
        /// </summary>
        public double SidePanelWidth
        {
            get { return GetValue<double>("SidePanelWidth", double.NaN); }
            set { SetValue("SidePanelWidth", double.NaN, value); }
        }

        /// <summary>
        /// Gets or sets whether the presentation panel is shown.
        /// </summary>
        public bool ShowPresentationPanel
        {
            get { return GetValue<bool>("ShowPresentationPanel", false); }
            set { SetValue("ShowPresentationPanel", false, value); }
        }

        /// <summary>
        /// Gets or sets whether the main window was maximized when it was closed.
        /// </summary>
        public bool MainWindowMaximized
        {
            get { return GetValue<bool>("MainWindowMaximized", false); }
            set { SetValue("MainWindowMaximized", false, value); }
        }

        private static ObservableCollection<string> s_recentFiles;

        /// <summary>
        /// Gets the recently used files, newest first; every change is written to the shared settings.
        /// </summary>
        public static ObservableCollection<string> RecentFiles
        {
            get
            {
                if (s_recentFiles == null)
                {
                    string stored = Shared.GetValue<string>("RecentFiles", null);
                    s_recentFiles = new ObservableCollection<string>(string.IsNullOrEmpty(stored) ? new string[0] : stored.Split('|'));
                    s_recentFiles.CollectionChanged += (sender, e) =>
                    {
                        Shared.SetValue("RecentFiles", string.Join("|", s_recentFiles));
                        Shared.Save();
                    };
                }
                return s_recentFiles;
            }
        }

        /// <summary>
        /// Gets or sets whether the get-started panel opens when the program starts.
        /// </summary>
        public bool ShowStartupPanel
        {
            get { return GetValue<bool>("ShowStartupPanel", true); }
            set { SetValue("ShowStartupPanel", true, value); }
        }

        private const string DefaultColorKey = "DefaultColorKey";
        private const string PrintSettingsKey = "PrintSettingsKey";
        private const string HeaderImageKey = "HeaderImageKey";
        private const string FooterImageKey = "FooterImageKey";
        const string DefaultColorArrayString = "f2ebe0,edf5ba,ffffff,d2ebff,f6eefd,f7f7f7,e8e8e8";

        /// <summary>
        /// Gets or sets the default color array.
        /// </summary>
        /// <value>The default color array.</value>
        public NMColor[] DefaultColorArray
        {
            get
            {
                var text = GetValue<string>(DefaultColorKey, DefaultColorArrayString);
                try
                {
                    return BuildDefaultColorArray(text);
                }
                catch
                {
                    return BuildDefaultColorArray(DefaultColorArrayString);
                }
            }
            set
            {
                if (value == null ||
                    (value).Length < 2)
                {
                    return;
                }
                var stringValues = value.Select(p => p.StringValue).ToArray();
                SetValue(DefaultColorKey, DefaultColorArrayString, string.Join(",", stringValues));
            }
        }

        private static NMColor[] BuildDefaultColorArray(string text)
        {
            var colors = text.Split(',');

            var nmColors = new List<NMColor>();

            foreach (var item in colors)
            {
                var color = new NMColor(item);
                nmColors.Add(color);
            }
            return nmColors.ToArray();
        }

        #region Members of Print and Preview

        /// <summary>
        /// Gets or sets the export slides size type.
        /// </summary>
        /// <value>The export slides size.</value>
        public int ExportSlidesSizeType
        {
            get { return GetValue<int>("ExportSlidesSizeType", 0); }
            set
            {
                SetValue("ExportSlidesSizeType", value);
                Save();
            }
        }

        /// <summary>
        /// Gets or sets the export slides size.
        /// </summary>
        /// <value>The export slides size.</value>
        public Size ExportSlidesSize
        {
            get { return GetValue<Size>("ExportSlidesSize", GetDefaultPageSize()); }
            set
            {
                SetValue("ExportSlidesSize", value);
                Save();
            }
        }

        /// <summary>
        /// Gets or sets the print orientation.
        /// </summary>
        /// <value>The print orientation.</value>
        public bool IsOrientationPotrait
        {
            get { return GetValue<bool>("IsOrientationPotrait"); }
            set
            {
                SetValue("IsOrientationPotrait", value);
                Save();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is fit to page.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is fit to page; otherwise, <c>false</c>.
        /// </value>
        public bool IsFitToPage
        {
            get { return GetValue<bool>("IsFitToPage"); }
            set
            {
                SetValue("IsFitToPage", value);
                Save();
            }
        }

        /// <summary>
        /// Gets or sets the maximum page width.
        /// </summary>
        /// <value>The maximum page width.</value>
        public int MaximumPageWidth
        {
            get { return GetValue<int>("MaximumPageWidth", 1); }
            set
            {
                SetValue("MaximumPageWidth", value);
                Save();
            }
        }

        /// <summary>
        /// Gets or sets the maximum page height.
        /// </summary>
        /// <value>The maximum page height.</value>
        public int MaximumPageHeight
        {
            get { return GetValue<int>("MaximumPageHeight", 1); }
            set
            {
                SetValue("MaximumPageHeight", value);
                Save();
            }
        }

        /// <summary>
        /// Gets or sets the alternating background color.
        /// </summary>
        /// <value>The alternating background color.</value>
        public bool AlternatingBackgroundColor
        {
            get { return GetValue<bool>("AlternatingBackgroundColor"); }
            set
            {
                SetValue("AlternatingBackgroundColor", value);
                Save();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [include notes].
        /// </summary>
        /// <value><c>true</c> if [include notes]; otherwise, <c>false</c>.</value>
        public bool IncludeTopicNotes
        {
            get { return GetValue<bool>("IncludeTopicNotes"); }
            set
            {
                SetValue("IncludeTopicNotes", value);
                Save();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [print slides].
        /// </summary>
        /// <value><c>true</c> if [print slides]; otherwise, <c>false</c>.</value>
        public bool IsPrintSlides
        {
            get { return GetValue<bool>("IsPrintSlides"); }
            set
            {
                SetValue("IsPrintSlides", value);
                Save();
            }
        }

        /// <summary>
        /// Gets or sets the index of the slides per page.
        /// </summary>
        /// <value>The index of the slides per page.</value>
        public int SlidesPerPageIndex
        {
            get { return GetValue<int>("SlidesPerPageIndex", 0); }
            set
            {
                SetValue("SlidesPerPageIndex", value);
                Save();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is slides order by horizontal.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is slides order by horizontal; otherwise, <c>false</c>.
        /// </value>
        public bool IsSlidesOrderByHorizontal
        {
            get { return GetValue<bool>("IsSlidesOrderByHorizontal"); }
            set
            {
                SetValue("IsSlidesOrderByHorizontal", value);
                Save();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [frame slides].
        /// </summary>
        /// <value><c>true</c> if [frame slides]; otherwise, <c>false</c>.</value>
        public bool FrameSlides
        {
            get { return GetValue<bool>("FrameSlides"); }
            set
            {
                SetValue("FrameSlides", value);
                Save();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [skip hidden slides].
        /// </summary>
        /// <value><c>true</c> if [skip hidden slides]; otherwise, <c>false</c>.</value>
        public bool SkipHiddenSlides
        {
            get { return GetValue<bool>("SkipHiddenSlides"); }
            set
            {
                SetValue("SkipHiddenSlides", value);
                Save();
            }
        }

        /// <summary>
        /// UI hook to save print information.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public void SavePrintSetting(PrintSettings settings)
        {
            SetValue(PrintSettingsKey, settings.GetStringValues());
        }

        /// <summary>
        /// UI will call this to load the PrintSettings.
        /// </summary>
        /// <param name="setting">The setting.</param>
        public void LoadPrintSetting(PrintSettings setting)
        {
            var stringValues = GetValue<string>(PrintSettingsKey, null);

            if (stringValues == null)
            {
                return;
            }

            try
            {
                setting.AssignStringValues(stringValues);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Gets or sets the header image ID.
        /// </summary>
        /// <value>The header image ID.</value>
        public string HeaderImageID
        {
            get
            {
                return GetColumnDataImageID(HeaderImageKey);
            }
            set
            {
                SetColumnDataImage(value, HeaderImageKey);
            }
        }
        
        /// <summary>
        /// Gets or sets the footer image ID.
        /// </summary>
        /// <value>The footer image ID.</value>
        public string FooterImageID
        {
            get
            {
                return GetColumnDataImageID(FooterImageKey);
            }
            set
            {
                SetColumnDataImage(value, FooterImageKey);
            }
        }

        private string GetColumnDataImageID(string columnKey)
        {
            try
            {
                var value = GetValue<string>(columnKey, null);
                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }

                var data = Convert.FromBase64String(value);
                using (var file = new TemporaryFile())
                {
                    using (var stream = new FileStream(file.Path, FileMode.Create, FileAccess.Write))
                    {
                        stream.Write(data, 0, data.Length);
                    }

                    return ImageHelper.GetImageResourceId(file.Path);
                }
            }
            catch { }
            return null;
        }

        private void SetColumnDataImage(string imageID, string columnKey)
        {
            try
            {
                if (string.IsNullOrEmpty(imageID))
                {
                    SetValue(columnKey, (byte[])null);
                }
                else
                {
                    var bitmap = ImageHelper.GetBitmapImage(imageID);
                    using (var stream = new MemoryStream())
                    {
                        var encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bitmap));
                        encoder.Save(stream);
                        stream.Flush();
                        SetValue(columnKey, Convert.ToBase64String(stream.GetBuffer()));
                    }
                }
            }
            catch { }
        }

        private static Size GetDefaultPageSize()
        {
            var bounds = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle).Bounds;
            return new Size(bounds.Width, bounds.Height);
        }

        #endregion
    }
}
