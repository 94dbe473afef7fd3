using System.Globalization;
using System.Threading;
using MineTro.Utils;
using MineTro.Utils.Configuration;

namespace MineTro.MainApplication
{
    /// <summary>
    /// The language of the user interface: the chosen culture name is kept in the shared
    /// configuration and applied when the program starts.
    /// </summary>
    public static class LocalizeManager
    {
        private const string LanguageSetting = "Language";

        public static void Initialize()
        {
            string language = ConfigurationProvider.Shared.GetValue<string>(LanguageSetting, null);
            if (string.IsNullOrEmpty(language))
                return;
            CultureInfo culture = CultureInfo.GetCultureInfo(language);
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        /// <summary>
        /// Saves the chosen language; it takes effect on the next start.
        /// </summary>
        public static void SetLanguageTo(ValueAndDescription language)
        {
            ConfigurationProvider.Shared.SetValue(LanguageSetting, language == null ? null : language.Value);
            ConfigurationProvider.Shared.Save();
        }
    }
}
