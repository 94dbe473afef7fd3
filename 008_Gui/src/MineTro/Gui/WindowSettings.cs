/*
 * Current user preferences, stored as keyed values through the configuration base class, with one
 * shared instance in `Shared`. String lists are packed into a single value joined by ';'. When the
 * stored version is 0, Upgrade copies values from the older XML-based settings class and reports
 * version 1. The UI language is kept as a culture name or "Default". PreferedCulture turns that
 * name back into one of the cultures in AvailableLanguages, falling back to the thread's UI
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Threading;
using System.Xml.Serialization;
using MineTro.Utils.Logging;
using NMUtils = MineTro.Utils;
namespace MineTro.GUI {
    public class WindowSettings : NMUtils.Configuration.DefaultConfigurationBase {
        private CultureInfo _defaultCulture;

        /// <summary>
        /// Records the thread's UI culture at the moment the shared instance is built; this becomes
        /// the first available language.
        /// </summary>
        private WindowSettings() {
            _defaultCulture = Thread.CurrentThread.CurrentUICulture;
        }

        public CultureInfo DefaultCulture {
            get { return _defaultCulture; }
        }

        static WindowSettings _shared = new WindowSettings();
        public static WindowSettings Shared {
            get { return _shared; }
        }

        #region Backward compatibility
        /// <summary>
        /// From version 0, values are taken from the older settings, which loads settings.xml on
        /// first access. Any failure is only logged, and 1 is still returned, so the upgrade is
        /// treated as done and the defaults are kept. Other versions pass through unchanged.
        /// </summary>
        protected override int Upgrade(int currentVersion) {
            if (currentVersion == 0) {
                try {
                    Compatible.WindowSettings old = Compatible.WindowSettings.Common;
                    SelectedLanguage = old.SelectedLanguage;
                    EnableAutomaticUpdates = old.EnableAutomaticUpdates;
                    CompletedTutorialIDs = old.CompletedTutorialIDs;
                    ImageDirectories = old.ImageDirectories;
                    SelectedLanguage = old.SelectedLanguage;
                    WarnIfPrintMarginOustideBound = old.WarnIfPrintMarginOustideBound;
                    string oldValue = ConfigurationManager.AppSettings["DefaultShowTutorMessageBox"];
                    // A missing or empty app.config entry counts as true, as does any casing of
                    // "true".
                    ShowTutorialMessageBox = string.IsNullOrEmpty(oldValue) || oldValue.ToLower() == "true";
                } catch (Exception exp) {
                    Logger.Shared.Log(LogSeverity.Warning, "could not upgrade from old windowsettings", exp, "using default values instead");
                }

                return 1;
            }
            return currentVersion;
        }
        #endregion
        public bool ShowTutorialMessageBox {
            get {
                return GetValue<bool>(@"ShowTutorialMessageBox", true);
            }
            set {
                // The second argument matches the default passed to GetValue in the getter; the
                // other setters follow the same pattern.
                SetValue<bool>(@"ShowTutorialMessageBox", true, value);
            }
        }

        public bool EnableAutomaticUpdates {
            get {
                return GetValue<bool>(@"EnableAutomaticUpdates", true);
            }
            set {
                SetValue<bool>(@"EnableAutomaticUpdates", true, value);
            }
        }

        public string[] CompletedTutorialIDs {
            get {
                return this[@"CompletedTutorialIDs"].Value.Split(';');
            }
            set {
                this[@"CompletedTutorialIDs"].Value = string.Join(";", value);
            }
        }

        public event EventHandler ImageDirectoriesChanged;
        public string[] ImageDirectories {
            get {
                // Empty entries are dropped, so "a;;b" gives ["a","b"] and an empty stored value
                // gives an empty array.
                List<string> result = new List<string>(this[@"ImageDirectories"].Value.Split(';'));
                result.RemoveAll(delegate(string s) { return string.IsNullOrEmpty(s); });
                return result.ToArray();
            }
            set {
                // Compares joined forms against the already-filtered getter, so only a real change
                // writes the value and raises the event.
                if (string.Join(";", ImageDirectories) != string.Join(";", value)) {
                    this["ImageDirectories"].Value = string.Join(";", value);
                    if (ImageDirectoriesChanged != null) {
                        ImageDirectoriesChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public bool WarnIfPrintMarginOustideBound {
            get {
                return GetValue<bool>(@"WarnIfPrintMarginOustideBound", true);
            }
            set {
                SetValue<bool>(@"WarnIfPrintMarginOustideBound", true, value);
            }
        }

        /// <summary>
        /// Returns the same culture object held in AvailableLanguages. A name that is not in that
        /// list is reset to "Default", which stores it and raises SelectedLanguageChanged from
        /// inside this getter.
        /// </summary>
        public CultureInfo PreferedCulture {
            get {
                if (SelectedLanguage != "Default") {
                    int idx = -1;
                    if ((idx = Array.FindIndex(AvailableLanguages.ToArray(), delegate(CultureInfo info) { return info.Name == SelectedLanguage; })) != -1) {
                        return AvailableLanguages[idx];
                    }

                    SelectedLanguage = "Default";
                }
                // This is the thread's UI culture when the call is made, which may differ from
                // DefaultCulture.
                return Thread.CurrentThread.CurrentUICulture;
            }
        }

        List<CultureInfo> _availableLanguages;
        /// <summary>
        /// Built lazily: the culture captured at construction comes first, then five fixed culture
        /// names. Callers get the list itself, not a copy.
        /// </summary>
        public List<CultureInfo> AvailableLanguages {
            get {
                if (_availableLanguages == null) {
                    _availableLanguages = new List<CultureInfo>();
                    _availableLanguages.Add(_defaultCulture);
                    _availableLanguages.Add(CreateCulture("en"));
                    _availableLanguages.Add(CreateCulture("he"));
                    _availableLanguages.Add(CreateCulture("ja"));
                    _availableLanguages.Add(CreateCulture("zh-CHT"));
                    _availableLanguages.Add(CreateCulture("zh-CHS"));
                }
                return _availableLanguages;
            }
        }

        private CultureInfo CreateCulture(string name) {
            CultureInfo info = new CultureInfo(name);
            // A neutral culture takes its date and number formats from the current UI culture.
            if (info != null && info.IsNeutralCulture) {
                info.DateTimeFormat = Thread.CurrentThread.CurrentUICulture.DateTimeFormat;
                info.NumberFormat = Thread.CurrentThread.CurrentUICulture.NumberFormat;
            }
            return info;
        }

        public event EventHandler<NMUtils.GenericEventArgs<string>> SelectedLanguageChanged;
        public virtual string SelectedLanguage {
            get {
                return GetValue<string>("SelectedLanguage", "Default");
            }
            set {
                // Only writes and raises the event when the name actually changes.
                if (SelectedLanguage != value) {
                    SetValue<string>("SelectedLanguage", "Default", value);
                    if (SelectedLanguageChanged != null) {
                        SelectedLanguageChanged(this, new NMUtils.GenericEventArgs<string>(value));
                    }
                }
            }
        }

        public void SetSelectedLanguage(CultureInfo info) {
            if (info != null) {
                // CultureInfo does not overload ==, so only the DefaultCulture instance itself
                // maps to "Default". A separate CultureInfo with the same name is stored by its
                // name. A null argument is ignored.
                SelectedLanguage = (info == DefaultCulture) ? "Default" : info.Name;
            }
        }
    }
}
