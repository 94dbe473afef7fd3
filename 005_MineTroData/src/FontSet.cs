/*
 * Describes a named set of five theme fonts, one per ThemeFontNames entry, kept as an
 * attached-property array so it travels with the object's XML element. The static constructor
 * fills ThemeNames and builds DefaultFontSet before any instance is used. The public constructor
 * builds a custom set from exactly five families. GetFontFamily searches the stored array by
 * FontSetName, while ThemeFonts and GetFont use a separate, lazily built array created from the
 * theme names. Load, Save and Clone move a set to and from XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;
using MineTro.Extensibility;
using MineTro.Common;
using MineTro.Utils.Logging;

namespace MineTro.Data
{
	/// <summary>
	/// Defines a set of fonts.  Meant to be attached to documents and shared among topics.
	/// </summary>
	public class FontSet : BaseObject, IFontSetProvider, IColorSetFontSet
	{
		#region Initialization / Shutdown

        /// <summary>
        /// Order matters here: themeNames and the three attached properties are assigned before
        /// DefaultFontSet is created, because its Id, Name and StoredThemeFonts setters go through
        /// those properties.
        /// </summary>
        static FontSet()
        {
		    // Index follows the enum's declaration order: 0 Title, 1 Topic1, 2 Topic2, 3 Callout,
		    // 4 Notes; the font arrays below use the same positions.
		    string[] names = new string[5];
			names[0] = ThemeFontNames.Title.ToString();
		    names[1] = ThemeFontNames.Topic1.ToString();
		    names[2] = ThemeFontNames.Topic2.ToString();
			names[3] = ThemeFontNames.Callout.ToString();
			names[4] = ThemeFontNames.Notes.ToString();
		    themeNames = names;

            idProperty = AttachedProperty.RegisterProperty("Id", "Id", typeof (string));
            nameProperty = AttachedProperty.RegisterProperty("Name", "Name", typeof(string));
            themeFontsProperty = AttachedProperty.RegisterProperty(null, "ThemeFonts", typeof(NMFont));

            DefaultFontSet = new FontSet();
			// The default set gets a fixed Id rather than the freshly generated one the custom
			// constructor assigns.
			DefaultFontSet.Id = "6A726B9B-89F8-405e-A8F3-B8F6C40ECCAA";
			DefaultFontSet.Name = Common.Resources.Strings.DefaultColor;

			FontSet fontSet = DefaultFontSet;
			NMFont[] themeFonts = new NMFont[5];
			// Each font is tagged with its theme name in FontSetName, which is the key
			// GetFontFamily matches on.
			themeFonts[0] = new NMFont(new FontFamily("Calibri")) { FontSetName = ThemeFontNames.Title.ToString()};
            themeFonts[1] = new NMFont(new FontFamily("Calibri")) { FontSetName = ThemeFontNames.Topic1.ToString() };
            themeFonts[2] = new NMFont(new FontFamily("Calibri")) { FontSetName = ThemeFontNames.Topic2.ToString() };
			themeFonts[3] = new NMFont(new FontFamily("Cambria")) { FontSetName = ThemeFontNames.Callout.ToString() };
			themeFonts[4] = new NMFont(new FontFamily("Cambria")) { FontSetName = ThemeFontNames.Notes.ToString() };
			fontSet.StoredThemeFonts = themeFonts;
	    }

        #endregion

        #region Constructors

        internal FontSet(XElement element) 
            : base(element)
        { }

        public FontSet()
            : base("fontSet")
		{ }

		/// <summary>
		/// themeFonts must have as many entries as ThemeNames (five), given in enum order; any
		/// other count throws ApplicationException before Id or Name are set.
		/// </summary>
		public FontSet(string name, FontFamily[] themeFonts)
			: this()
		{
			if (themeFonts.Count() != ThemeNames.Count())
				throw new ApplicationException("ThemeFonts and ThemeNames counts do not match.");

			// A new GUID is made for each call, so two sets built with the same name still get
			// distinct Ids.
			Id = Guid.NewGuid().ToString();
			Name = name;
			NMFont[] customThemeFonts = new NMFont[5];
			customThemeFonts[0] = new NMFont(themeFonts[0]) { FontSetName = ThemeFontNames.Title.ToString() };
            customThemeFonts[1] = new NMFont(themeFonts[1]) { FontSetName = ThemeFontNames.Topic1.ToString() };
            customThemeFonts[2] = new NMFont(themeFonts[2]) { FontSetName = ThemeFontNames.Topic2.ToString() };
			customThemeFonts[3] = new NMFont(themeFonts[3]) { FontSetName = ThemeFontNames.Callout.ToString() };
			customThemeFonts[4] = new NMFont(themeFonts[4]) { FontSetName = ThemeFontNames.Notes.ToString() };
			StoredThemeFonts = customThemeFonts;
		}

		#endregion

        #region Style Properties

        public enum ThemeFontNames
        {
            Title,
            Topic1,
            Topic2,
            Callout,
            Notes
        }

        static string[] themeNames;
        public static string[] ThemeNames
        {
            get { return themeNames; }          
        }

        static AttachedProperty idProperty;
        /// <summary>
        /// Assumed to be a GUID.
        /// </summary>
        public string Id
        {
            get { return GetValue<string>(idProperty); }
            set { SetValue<string>(idProperty, value); }
        }

        static AttachedProperty nameProperty;
        public string Name
        {
            get { return GetValue<string>(nameProperty); }
            set { SetValue<string>(nameProperty, value); }
        }

        public string DisplayName
        {
            get { return Name.Localize("FontSet.Name"); }
        }

        /// <summary>
        /// Kept in a plain field rather than an attached property, unlike Id and Name.
        /// </summary>
        bool isBuiltInSet;
        public bool IsBuiltInSet
        {
            get { return isBuiltInSet; }
            set { isBuiltInSet = value; }
        }

        static AttachedProperty themeFontsProperty;
        /// <summary>
        /// This array, not ThemeFonts, is what GetFontFamily searches.
        /// </summary>
        private NMFont[] StoredThemeFonts
        {
            get { return GetValue<NMFont[]>(themeFontsProperty); }
            set { SetValue<NMFont[]>(themeFontsProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Matches FontSetName without regard to case, so "topic1" finds the Topic1 font; when
        /// nothing matches, an error is logged and null is returned.
        /// </summary>
        public FontFamily GetFontFamily(string name)
        {
            foreach (NMFont p in StoredThemeFonts)
            {
                if (string.Equals(p.FontSetName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return p.InternalFontFamily;
                }
            }

		    Logger.Shared.Log(LogSeverity.Error, "Couldn't find font named '{0}'.".FormatWith(name), LogArea.Data);
            return null;
        }

        /// <summary>
        /// Searches ThemeFonts and compares each font's Name with the enum's text, e.g. Notes
        /// against "Notes"; returns null if none matches.
        /// </summary>
        public NMFont GetFont(ThemeFontNames name)
	    {
		    return ThemeFonts.FirstOrDefault(p => string.Equals(p.Name, name.ToString(), StringComparison.OrdinalIgnoreCase));
	    }
		
		public NMFont[] ThemeFonts
		{
			get
			{
				// Built once per instance, one NMFont per entry of ThemeNames in order, and then
				// cached; later changes to StoredThemeFonts do not rebuild it.
				if (backingThemeFonts == null)
				{
					List<NMFont> fonts = new List<NMFont>();
					foreach (string name in ThemeNames)
					{
						NMFont font = new NMFont(name);
						fonts.Add(font);
					}

					backingThemeFonts = fonts.ToArray();
				}

				return backingThemeFonts;
			}
		}

        public static FontSet Load(string filePath)
        {
            XElement element = XElement.Load(filePath);
            return new FontSet(element);
        }

        public void Save(string filePath)
        {
            // CommitPluginData runs before the element is written, so whatever it commits is part
            // of the saved file.
            CommitPluginData();
            PersistedData.Element.Save(filePath);
        }

        public FontSet Clone()
        {
            // Round-trips through XML text, so only what ToXml writes is copied; isBuiltInSet
            // starts false in the copy and ThemeFonts is rebuilt lazily.
            return new FontSet(XElement.Parse(this.ToXml()));
        }

        #endregion

        #region IFontSetProvider

        /// <summary>
        /// Assigned only in the static constructor in this class.
        /// </summary>
        public static FontSet DefaultFontSet { get; private set; }

        /// <summary>
        /// A font set acts as its own provider.
        /// </summary>
        FontSet IFontSetProvider.FontSet
        {
            get { return this; }
        }

		#endregion

		#region Fields

		NMFont[] backingThemeFonts;

		#endregion

		public event EventHandler FontSetChanged;
	}
}
