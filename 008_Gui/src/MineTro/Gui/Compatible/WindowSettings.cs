/*
 * Holds a few user preferences and writes them to "settings.xml" whenever one changes. The shared
 * instance is loaded from that file on first access, or built from app.config defaults if loading
 * fails. Writing is held back while the nesting counter `changeLevel` is above zero. The counter
 * starts at 128, so setters that run while an instance is still being built never write, and
 * `Common` resets it to 0 once the instance is ready. `StartChanging`/`EndChanging` pairs raise
 * and lower the counter, so a batch of changes is written once at the end.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Xml.Serialization;
using MineTro.Utils;
using NMUtils = MineTro.Utils;

namespace MineTro.GUI.Compatible
{
    public class WindowSettings
    {
        private static WindowSettings settings;
        public static WindowSettings Common
        {
            get
            {
                // Built only once; after that every caller shares the same instance.
                if (settings == null)
                {
                    if (!SettingsWriter.TryLoad("settings.xml", out settings))
                    {
                        settings = new WindowSettings();
                        settings.ShowTutorialMessageBox =
                            ConfigurationManager.AppSettings["DefaultShowTutorMessageBox"].ToLower() == "true";
                        settings.EnableAutomaticUpdates =
                            ConfigurationManager.AppSettings["DefaultEnableAutomaticUpdates"].ToLower() == "true";
                    }
                    // From here on each property set writes the file, unless a StartChanging is
                    // still open.
                    settings.changeLevel = 0;
                }
                return settings;
            }
        }

        /// <summary>
        /// Any nonzero level means building or batching is in progress, so the write is skipped and
        /// left to the EndChanging call that brings the level back to 0.
        /// </summary>
        private void Save()
        {
            if (changeLevel == 0)
            {
                SettingsWriter.Save("settings.xml", this);
            }
        }

        public void StartChanging()
        {
            changeLevel++;
        }

        /// <summary>
        /// Calls must pair with StartChanging. With two nested starts, the level goes 2 → 1 with no
        /// write, then 1 → 0 and the file is written. An extra call throws instead of going
        /// negative.
        /// </summary>
        public void EndChanging()
        {
            if (changeLevel < 1)
            {
                throw new InvalidProgramException();
            }
            changeLevel--;
            Save();
        }
        private int changeLevel = 128;

        bool showTutorialMessageBox = true;
        /// <summary>
        /// The setter writes even when the value is unchanged; the same holds for
        /// EnableAutomaticUpdates and CompletedTutorialIDs.
        /// </summary>
        public bool ShowTutorialMessageBox
        {
            get
            {
                return showTutorialMessageBox;
            }
            set
            {
                showTutorialMessageBox = value;
                Save();
            }
        }

        bool enableAutomaticUpdates = false;
        public bool EnableAutomaticUpdates
        {
            get
            {
                return enableAutomaticUpdates;
            }
            set
            {
                enableAutomaticUpdates = value;
                Save();
            }
        }

        string[] completedTutorialIDs = new string[0];
        public string[] CompletedTutorialIDs
        {
            get
            {
                return completedTutorialIDs;
            }
            set
            {
                completedTutorialIDs = value;
                Save();
            }
        }

        public event EventHandler ImageDirectoriesChanged;
        string[] imageDirectories;
        public string[] ImageDirectories
        {
            // Never returns null, even when nothing has been stored.
            get
            {
                if (imageDirectories == null)
                {
                    return new string[0];
                }
                return imageDirectories;
            }
            set
            {
                imageDirectories = value;
                Save();
                if (ImageDirectoriesChanged != null)
                {
                    ImageDirectoriesChanged(this, EventArgs.Empty);
                }
            }
        }

        bool warnAboutPrintmargin = true;
        public event EventHandler WarnAboutPrintMarginChanged;
        public bool WarnIfPrintMarginOustideBound
        {
            get
            {
                return warnAboutPrintmargin;
            }
            set
            {
                // An equal value returns early, so there is no write and no event.
                if (warnAboutPrintmargin == value) return;

                warnAboutPrintmargin = value;
                Save();
                if (WarnAboutPrintMarginChanged != null)
                {
                    WarnAboutPrintMarginChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// "Default", or a name the CultureInfo constructor rejects, falls back to the current UI
        /// culture instead of throwing.
        /// </summary>
        public CultureInfo PreferedCulture
        {
            get
            {
                if (SelectedLanguage != "Default")
                {
                    try
                    {
                        return new CultureInfo(SelectedLanguage);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                return CultureInfo.CurrentUICulture;
            }
        }

        string _selectedLanguage = "Default";
        public virtual string SelectedLanguage
        {
            get
            {
                return _selectedLanguage;
            }
            set
            {
                // object.Equals also handles a null old or new value; the value is written before
                // listeners are told.
                if (object.Equals(_selectedLanguage, value)) return;

                _selectedLanguage = value;
                Save();
                OnSelectedLanguageChanged(new GenericEventArgs<string>(value));
            }
        }

        protected virtual void OnSelectedLanguageChanged(GenericEventArgs<string> e)
        {
            if (SelectedLanguageChanged != null)
            {
                SelectedLanguageChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<string>> SelectedLanguageChanged;
    }
}
