/*
 * Holds the application's user preferences in one object, reached through Instance, whose
 * properties read and write keys in the configuration store inherited from
 * DefaultConfigurationBase. Most of these properties pass the key and a default value to GetValue
 * and SetValue. Construction runs Initalize. On a stored Version of 0 it seeds the update-check
 * setting from the application settings and writes Version 1. It then wraps four screenwriting
 * string arrays in NMList objects whose ListChanged handlers copy each list back into its array
 * property, and so into the store. The layout engine, branch layout manager and print setup
 * dictionary are built on first access and cached in fields, and a few setters raise
 * PropertyChanged or SnapLinesChanged after storing the new value.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using GNUstep.AppKit;
using System.Configuration;

using MineTro.Utils;
using MineTro.Utils.Configuration;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Data
{
    /// <summary>
    /// Only setters that call OnPropertyChanged notify INotifyPropertyChanged listeners. The
    /// others, such as AutoSave or the link line settings, change the stored value without any
    /// notification.
    /// </summary>
    public class NMPreferences : DefaultConfigurationBase, INotifyPropertyChanged, IScreenwritingSettings
    {
        /// <summary>
        /// Cache behind LayoutEngine; it stays null until that getter first runs.
        /// </summary>
        private NMLayoutEngine _layoutEngine;
        /// <summary>
        /// Cache behind the BranchInternalLayoutManager property; it is created on the first read.
        /// </summary>
        private BranchInternalLayoutManager _branchSizeManager;

        #region constructor

        /// <summary>
        /// The constructor is private, so outside code has to obtain the object through Instance.
        /// Each construction runs Initalize once.
        /// </summary>
        private NMPreferences()
        {
            Initalize();
        }

        //these use to be part of the constructor
        // but we moved it to a separate method that is
        // always called now so custom upgrade processes can move the config over
        // before being called
        private void Initalize()
        {
            if (Version == 0) { //no matter the current version (hard coded)
                // Reads the DefaultEnableAutomaticUpdates entry from appSettings. When the key is
                // absent the indexer yields null, which the next line handles.
                string defChecksForUpdates = ConfigurationManager.AppSettings["DefaultEnableAutomaticUpdates"];

                // Updates stay enabled unless the entry holds something other than "true" in any
                // letter case. A missing or empty entry gives true, "TRUE" gives true, and "false"
                // or "0" gives false.
                CheckForUpdatesOnStartup = (string.IsNullOrEmpty(defChecksForUpdates) || defChecksForUpdates.ToLower() == "true");
                //increment so we only do this once and so the Version key is written out
                Version = 1;
            }

            //setup our special lists
            TransitionPrefixList = new NMList<string>(TransitionPrefixArray);
            TransitionPrefixList.AllowDuplicates = false;
            // Every list change replaces the stored array with a fresh copy through the array
            // setter, which updates the cached field and persists it. The reverse does not happen:
            // assigning TransitionPrefixArray directly does not rebuild TransitionPrefixList.
            TransitionPrefixList.ListChanged += (sender,e) => { TransitionPrefixArray = TransitionPrefixList.ToArray(); };
            // Character extensions follow the same pattern: the list is built from the array,
            // duplicates are refused, and each change is written back through
            // CharacterExtensionArray.
            CharacterExtensionList = new NMList<string>(CharacterExtensionArray);
            CharacterExtensionList.AllowDuplicates = false;
            CharacterExtensionList.ListChanged += (sender, e) => { CharacterExtensionArray = CharacterExtensionList.ToArray(); };
            // Scene prefixes and, below, scene times use the same wiring, each writing back
            // through its own array property.
            ScenePrefixList = new NMList<string>(ScenePrefixArray);
            ScenePrefixList.AllowDuplicates = false;
            ScenePrefixList.ListChanged += (sender, e) => { ScenePrefixArray = ScenePrefixList.ToArray(); };
            SceneTimeList = new NMList<string>(SceneTimeArray);
            SceneTimeList.AllowDuplicates = false;
            SceneTimeList.ListChanged += (sender, e) => { SceneTimeArray = SceneTimeList.ToArray(); };
        }

        #endregion

        #region singleton access

        public static NMPreferences Instance
        {
            // Returns whatever Singleton<NMPreferences> holds. Callers read preferences through
            // this property because the constructor is private.
            get { return Singleton<NMPreferences>.Instance; }
        }

        #endregion

        #region data version

        /// <summary>
        /// This version number is used mainly to control an upgrade process if the user
        /// updates from a prior version to a later one.
        /// </summary>
        private int Version
        {
            // Read with no default. Initalize treats a result of 0 as settings that were never
            // versioned.
            get { return GetValue<int>("Version"); }
            set { SetValue<int>("Version", value); }
        }
        #endregion

        #region layout and sizing
        public NMLayoutEngine LayoutEngine
        {
            get
            {
                // Created on first read and reused afterwards. There is no setter, so every caller
                // of this instance gets the same engine.
                if (_layoutEngine == null)
                {
                    _layoutEngine = new NMLayoutEngine();
                }

                return _layoutEngine;
            }
        }
        public BranchInternalLayoutManager BranchInternalLayoutManager
        {
            get
            {
                // Same lazy pattern: built once, then the cached manager is returned.
                if (_branchSizeManager == null)
                {
                    _branchSizeManager = new BranchInternalLayoutManager();
                }

                return _branchSizeManager;
            }
        }
        #endregion

        #region Settings Facade methods
        public string Creator
        {
            get
            {
                // Reads the entry's Value through the indexer, so no default is supplied here,
                // unlike the GetValue-backed properties. Organization below works the same way.
                return this["Creator"].Value;
            }
            set
            {
                this["Creator"].Value = value;
            }
        }
        public string Organization
        {
            get
            {
                return this["Organization"].Value;
            }
            set
            {
                this["Organization"].Value = value;
            }
        }
        public NSShadow Shadow
        {
            get
            {
                // Builds a new NSShadow on every read and keeps nothing. Changes made to the
                // returned object are therefore not seen by the next caller.
                NSShadow shadow = new NSShadow();
                return shadow;
            }
        }

        public bool CheckForUpdatesOnStartup
        {
            // Stored under its own name with a default of true. On a first run Initalize may
            // already have written a value taken from the application settings.
            get { return GetValue<bool>("CheckForUpdatesOnStartup", true); }
            set { 
                SetValue<bool>("CheckForUpdatesOnStartup", true, value);
                // Raised after SetValue, so a listener that reads the property inside its handler
                // sees the new value.
                OnPropertyChanged("CheckForUpdatesOnStartup");
            }
        }
        #endregion

        #region outline numbering
        public TextRelativePosition GetTextRelativePositionForGraphic( NMGraphic aGraphic )
        {
            // A null graphic gets the same answer as a line: text below it.
            if (aGraphic == null) return TextRelativePosition.Below;

            // Closed shapes and CUSTOM get centred text. LINE, FLEXIBRANCH, WINDOWS_IMAGE and any
            // class not listed get text below. For example, OVAL gives Centered and WINDOWS_IMAGE
            // gives Below.
            switch ((aGraphic).GraphicClass)
            {
                case GRAPHIC_CLASS.RECTANGLE:
                case GRAPHIC_CLASS.OVAL:
                case GRAPHIC_CLASS.CLOUD:
                case GRAPHIC_CLASS.CUSTOM://could be any shape, so default to centered
                    {
                        return TextRelativePosition.Centered;
                    }
                case GRAPHIC_CLASS.LINE:
                case GRAPHIC_CLASS.FLEXIBRANCH:
                    {
                        return TextRelativePosition.Below;
                    }
                case GRAPHIC_CLASS.WINDOWS_IMAGE:
                default:
                    {
                        return TextRelativePosition.Below;
                    }
            }
        }
        public PrintDictionary PrintSetupDictionary
        {
            get
            {
                // Built once: it is filled from the stringDictionary of the PrintSetupDictionary
                // entry, then kept in the field below for later reads.
                if (printSetupDictionary == null)
                {
                    printSetupDictionary = new PrintDictionary();
                    printSetupDictionary.SetValues(this["PrintSetupDictionary"].stringDictionary);
                    // Each Updated event assigns the whole dictionary back to the same entry. This
                    // keeps the store in step with edits made through the returned object.
                    printSetupDictionary.Updated += (sender, e) => {
                        this["PrintSetupDictionary"].stringDictionary = printSetupDictionary;
                    };
                }
                return printSetupDictionary;
            }
        }
        /// <summary>
        /// Backing cache for PrintSetupDictionary; it stays null until that getter runs.
        /// </summary>
        private PrintDictionary printSetupDictionary = null;
        #endregion

        #region Instant Layout Features
        /// <summary>
        /// Always reports assisted layout; the stored value is still written.
        /// </summary>
        public LayoutAssistanceMode LayoutAssistanceMode
        {
            get { return LayoutAssistanceMode.AssistedLayout; }
            set { SetValue<LayoutAssistanceMode>("LayoutAssistanceMode", LayoutAssistanceMode.AssistedLayout,value ); }
        }
        #endregion

        #region branch ordering
        public bool SnapLines
        {
            get { return GetValue<bool>("SnapLines", false); }
            set
            {
                // Compares against the value the getter reports and returns early when they match.
                // SnapLinesChanged therefore fires only on a real change, and setting the same
                // value twice raises nothing the second time.
                if (SnapLines == value) return;

                SetValue<bool>("SnapLines",false, value);
                if (SnapLinesChanged != null)
                {
                    // Raised after the store is updated, and handlers receive the new value in the
                    // event args.
                    SnapLinesChanged(this, new GenericEventArgs<bool>(value));
                }
            }
        }
        public event EventHandler<GenericEventArgs<bool>> SnapLinesChanged;

        public BranchOrderingMode BranchOrderingMode
        {
            // Default is ClockwiseFromVertical. The setter leaves the generic type to be inferred
            // from the value argument.
            get { return GetValue<BranchOrderingMode>("BranchOrderingMode", Data.BranchOrderingMode.ClockwiseFromVertical); }
            set { SetValue("BranchOrderingMode", Data.BranchOrderingMode.ClockwiseFromVertical, value); }
        }
        #endregion

        #region Map Layout
        public bool DisplayingOutlineNumbers
        {
            get { return GetValue<bool>("DisplayingOutlineNumbers", true); }
            set { SetValue<bool>("DisplayingOutlineNumbers", true, value); }
        }
        public SizeF CanvasSize
        {
            // Color, Font and SizeF defaults in this class are written as text, here "4441, 2100",
            // whereas the int, bool and float defaults are typed literals.
            get { return GetValue<SizeF>("CanvasSize", "4441, 2100"); }
            set { SetValue<SizeF>("CanvasSize", "4441, 2100", value); }
        }
        public GRAPHIC_CLASS BranchType
        {
            get { return GetValue<GRAPHIC_CLASS>("BranchType", GRAPHIC_CLASS.LINE); }
            set { SetValue<GRAPHIC_CLASS>("BranchType", GRAPHIC_CLASS.LINE, value); }
        }

        public string CustomBranchTypeName
        {
            get
            {
                // Like Creator, this is read straight from the entry's Value with no default.
                return this["CustomBranchTypeName"].Value;
            }
            set
            {
                this["CustomBranchTypeName"].Value = value;
            }
        }

        public bool AutoSave
        {
            get { return GetValue<bool>("AutoSave", false); }
            set { SetValue<bool>("AutoSave", false, value); }
        }

        public int AutoSaveTime
        {
            get { return GetValue<int>("AutoSaveTime", 30); }
            set { SetValue<int>("AutoSaveTime", 30, value); }
        }

        public bool SaveBackup
        {
            get { return GetValue<bool>("SaveBackup", true); }
            set
            {
                SetValue<bool>("SaveBackup", true, value);
                // Unlike AutoSave and AutoSaveTime above, this setter notifies PropertyChanged
                // listeners.
                OnPropertyChanged("SaveBackup");
            }
        }

        public bool TextMaxWidthSet
        {
            // The stored key is WidthConstrained, not the property name. Changing the key string
            // would lose values already saved, and the same holds for ConstrainedWidth and
            // RepelDistance below.
            get { return GetValue<bool>("WidthConstrained", false); }
            set { SetValue<bool>("WidthConstrained", false, value); }
        }


        public float TextMaxWidth
        {
            get { return GetValue<float>("ConstrainedWidth", 50.0f); }
            set { SetValue<float>("ConstrainedWidth", 50.0f, value); }
        }

        public int BranchSpacingFirstLevel
        {
            get { return GetValue<int>("BranchSpacingFirstLevel", 100); }
            set { SetValue<int>("BranchSpacingFirstLevel", 100, value); }
        }

        public int BranchSpacingBetweenChildren
        {
            get { return GetValue<int>("BranchSpacingBetweenChildren", 30); }
            set { SetValue<int>("BranchSpacingBetweenChildren", 30, value); }
        }

        public int BranchRepelDistance
        {
            get { return GetValue<int>("RepelDistance", 10); }
            set { SetValue<int>("RepelDistance", 10, value); }
        }

        public Color FillColor
        {
            get { return GetValue<Color>( "FillColor" , "White" ); }
            set { SetValue<Color>( "FillColor" , "White" , value ); }
        }

        public bool ContinuousSpellCheck
        {
            get { return GetValue<bool>("ContinuousSpellCheck", true); }
            set { SetValue<bool>("ContinuousSpellCheck", true, value); }
        }

        public Font CenterFont
        {
            get { return GetValue<Font>("CenterFont", "Tahoma, 22"); }
            // Each font setter stores first and then raises PropertyChanged with its own property
            // name. Defaults are a font name and size as text: 22 for the centre font, 16 for
            // first level and 12 for the rest.
            set { SetValue<Font>("CenterFont", "Tahoma, 22", value); OnPropertyChanged("CenterFont"); }
        }

        public Font FirstLevelFont
        {
            get { return GetValue<Font>("FirstLevelFont", "Tahoma, 16"); }
            set { SetValue<Font>("FirstLevelFont", "Tahoma, 16", value); OnPropertyChanged("FirstLevelFont"); }
        }

        public Font OutlineNumberFont
        {
            get { return GetValue<Font>("OutlineNumberFont", "Tahoma, 12"); }
            set { SetValue<Font>("OutlineNumberFont", "Tahoma, 12", value); OnPropertyChanged("OutlineNumberFont"); }
        }

        public Font AttachedGraphicFont
        {
            get { return GetValue<Font>("AttachedGraphicFont", "Tahoma, 12"); }
            set { SetValue<Font>("AttachedGraphicFont", "Tahoma, 12", value); OnPropertyChanged("AttachedGraphicFont"); }
        }

        public Font BranchNotesFont
        {
            get { return GetValue<Font>("BranchNotesFont", "Tahoma, 12"); }
            set { SetValue<Font>("BranchNotesFont", "Tahoma, 12", value); OnPropertyChanged("BranchNotesFont"); }
        }

        public Font BranchFont
        {
            get { return GetValue<Font>("BranchFont", "Tahoma, 12"); }
            set { SetValue<Font>("BranchFont", "Tahoma, 12", value); OnPropertyChanged("BranchFont"); }
        }
        #endregion

        #region default graphic props
        public LinkLineColorMode LinkColorMode
        {
            // Default is StartColor. The color, width and style entries below are separate keys
            // with their own defaults.
            get { return GetValue<LinkLineColorMode>("LinkColorMode", LinkLineColorMode.StartColor); }
            set { SetValue<LinkLineColorMode>("LinkColorMode", LinkLineColorMode.StartColor, value); }
        }
        public Color LinkLineColor
        {
            get { return GetValue<Color>("LinkLineColor", "Black"); }
            set { SetValue<Color>("LinkLineColor", "Black", value); }
        }
        public float LinkLineWidth
        {
            get { return GetValue<float>("LinkLineWidth", 1.0F); }
            set { SetValue<float>("LinkLineWidth", 1.0F, value); }
        }
        public Graphics.LineStyle LinkLineStyle
        {
            get { return GetValue<Graphics.LineStyle>("LinkLineStyle", Graphics.LineStyle.Solid); }
            set { SetValue<Graphics.LineStyle>("LinkLineStyle", Graphics.LineStyle.Solid, value); }
        }

        /// <summary>
        /// Start and end arrows each have their own style, filled flag, length and width keys. Both
        /// ends default to no arrow style, filled, length 15 and width 8.
        /// </summary>
        public LinkLineArrowStyle LinkLineStartArrowStyle
        {
            get { return GetValue<LinkLineArrowStyle>("LinkLineStartArrowStyle", LinkLineArrowStyle.None); }
            set { SetValue<LinkLineArrowStyle>("LinkLineStartArrowStyle", LinkLineArrowStyle.None, value); }
        }

        public LinkLineArrowStyle LinkLineEndArrowStyle
        {
            get { return GetValue<LinkLineArrowStyle>("LinkLineEndArrowStyle", LinkLineArrowStyle.None); }
            set { SetValue<LinkLineArrowStyle>("LinkLineEndArrowStyle", LinkLineArrowStyle.None, value); }
        }

        public Boolean LinkEndFilled
        {
            get { return GetValue<Boolean>("LinkEndFilled", true); }
            set { SetValue<Boolean>("LinkEndFilled", true, value); }
        }

        public Boolean LinkStartFilled
        {
            get { return GetValue<Boolean>("LinkStartFilled", true); }
            set { SetValue<Boolean>("LinkStartFilled", true, value); }
        }

        public float LinkLineStartArrowLength
        {
            get { return GetValue<float>("LinkLineStartArrowLength", 15.0F); }
            set { SetValue<float>("LinkLineStartArrowLength", 15.0F, value); }
        }

        public float LinkLineStartArrowWidth
        {
            get { return GetValue<float>("LinkLineStartArrowWidth", 8.0F); }
            set { SetValue<float>("LinkLineStartArrowWidth", 8.0F, value); }
        }

        public float LinkLineEndArrowLength
        {
            get { return GetValue<float>("LinkLineEndArrowLength", 15.0F); }
            set { SetValue<float>("LinkLineEndArrowLength", 15.0F, value); }
        }

        public float LinkLineEndArrowWidth
        {
            get { return GetValue<float>("LinkLineEndArrowWidth", 8.0F); }
            set { SetValue<float>("LinkLineEndArrowWidth", 8.0F, value); }
        }
        public GRAPHIC_CLASS AttachedGraphicType
        {
            // The default attached graphic class is TEXT, which is not one of the classes
            // GetTextRelativePositionForGraphic lists.
            get { return GetValue<GRAPHIC_CLASS>("AttachedGraphicType", GRAPHIC_CLASS.TEXT); }
            set { SetValue<GRAPHIC_CLASS>("AttachedGraphicType", GRAPHIC_CLASS.TEXT, value); }
        }
        public float LineWidth
        {
            get { return GetValue<float>("LineWidth", 1.0F); }
            set { SetValue<float>("LineWidth", 1.0F, value); }
        }

        public Color LineColor
        {
            get { return GetValue<Color>("LineColor", "Black"); }
            set { SetValue<Color>("LineColor", "Black", value); }
        }

        public float RectCornerAmount
        {
            get { return GetValue<float>("RectCornerAmount", 15.0F); }
            set { SetValue<float>("RectCornerAmount", 15.0F, value); }
        }

        public CornerStyle RectCornerMode
        {
            get { return GetValue<CornerStyle>("RectCornerMode", CornerStyle.Square); }
            set { SetValue<CornerStyle>("RectCornerMode", CornerStyle.Square, value); }
        }

        /// <summary>
        /// this is a global prop that is already saved etc. so it's safe to begin using
        /// </summary>
        public GraphicColoringMode ColoringMode
        {
            get { return GetValue<GraphicColoringMode>("ColoringMode", GraphicColoringMode.Rainbow); }
            set { SetValue<GraphicColoringMode>("ColoringMode", GraphicColoringMode.Rainbow, value); }
        }

        public float RainbowSaturation
        {
            // Saturation defaults to 1.0 and angle to 0.0. Both are stored and returned as given,
            // with no clamping in this class.
            get { return GetValue<float>("RainbowSaturation", 1.0F); }
            set { SetValue<float>("RainbowSaturation", 1.0F, value); }
        }

        public float RainbowAngle
        {
            get { return GetValue<float>("RainbowAngle", 0.0F); }
            set { SetValue<float>("RainbowAngle", 0.0F, value); }
        }
        #endregion

        #region Background props
        public Color BackgroundColor
        {
            get { return GetValue<Color>("BackgroundColor", "White"); }
            set { SetValue<Color>("BackgroundColor", "White", value); }
        }


        public float BackgroundImageOpacity
        {
            // Defaults to 1.0 and is stored as given, with no range check here.
            get { return GetValue<float>("BackgroundImageOpacity", 1.0F); }
            set { SetValue<float>("BackgroundImageOpacity", 1.0F, value); }
        }

        public ImageTileMode BackgroundImageTileMode
        {
            get { return GetValue<ImageTileMode>("BackgroundImageTileMode", ImageTileMode.CenterTile); }
            set { SetValue<ImageTileMode>("BackgroundImageTileMode", ImageTileMode.CenterTile, value); }
        }

        #endregion

        #region padded fields for quasi-config dynamic properties
        public bool ShowCollapseSign
        {
            get { return GetValue<bool>("ShowCollapseSign", true); }
            set { SetValue<bool>("ShowCollapseSign", true, value); }
        }

        public bool ShowPageFrames
        {
            get { return GetValue<bool>("ShowPageFrames", true); }
            set { SetValue<bool>("ShowPageFrames", true, value); }
        }

        public OutlineFormat[] OutlineFormat
        {
            // Passes an empty object array as the default. Like the other array setters, the
            // setter passes no default.
            get { return GetArrayValue<OutlineFormat>("OutlineFormat", new object[0]); }
            set { SetArrayValue<OutlineFormat>("OutlineFormat", value); }
        }

        public int OutlineNumbersToLevel
        {
            // Default is -1. The value is stored and returned unchanged by this class.
            get { return GetValue<int>("OutlineNumbersToLevel", -1); }
            set { SetValue<int>("OutlineNumbersToLevel", -1, value); }
        }

        public bool ChildOutlineNumberingTopDown
        {
            get { return GetValue<bool>("ChildOutlineNumberingTopDown", true); }
            set { SetValue<bool>("ChildOutlineNumberingTopDown", true, value); }
        }
        #endregion

        #region boundary settings
        public bool DisplayingBoundaries
        {
            // Boundary defaults: a black solid line of width 1, white fill, rounded corners of
            // radius 10, margin 3, and the line color inherited.
            get { return GetValue<bool>("DisplayingBoundaries", true); }
            set { SetValue<bool>("DisplayingBoundaries", true, value); }
        }
        public Color BoundaryDefaultLineColor
        {
            get { return GetValue<Color>("BoundaryDefaultLineColor", "Black"); }
            set { SetValue<Color>("BoundaryDefaultLineColor", "Black", value); }
        }
        public Color BoundaryDefaultFillColor
        {
            get { return GetValue<Color>("BoundaryDefaultFillColor", "White"); }
            set { SetValue<Color>("BoundaryDefaultFillColor", "White", value); }
        }
        public Graphics.LineStyle BoundaryDefaultLineStyle
        {
            get { return GetValue<Graphics.LineStyle>("BoundaryDefaultLineStyle", Graphics.LineStyle.Solid); }
            set { SetValue<Graphics.LineStyle>("BoundaryDefaultLineStyle", Graphics.LineStyle.Solid, value); }
        }
        public float BoundaryDefaultLineWidth
        {
            get { return GetValue<float>("BoundaryDefaultLineWidth", 1.0f); }
            set { SetValue<float>("BoundaryDefaultLineWidth", 1.0f, value); }
        }
        public float BoundaryDefaultCurveRadius
        {
            get { return GetValue<float>("BoundaryDefaultCurveRadius", 10.0f); }
            set { SetValue<float>("BoundaryDefaultCurveRadius", 10.0f, value); }
        }
        public CornerStyle BoundaryDefaultCornerStyle
        {
            get { return GetValue<CornerStyle>("BoundaryDefaultCornerStyle", CornerStyle.Rounded); }
            set { SetValue<CornerStyle>("BoundaryDefaultCornerStyle", CornerStyle.Rounded, value); }
        }
        public float BoundaryDefaultMargin
        {
            get { return GetValue<float>("BoundaryDefaultMargin", 3.0f); }
            set { SetValue<float>("BoundaryDefaultMargin", 3.0f, value); }
        }
        public bool BoundaryDefaultInheritsLineColor
        {
            get { return GetValue<bool>("BoundaryDefaultInheritsLineColor", true); }
            set { SetValue<bool>("BoundaryDefaultInheritsLineColor", true, value); }
        }

        #endregion

        #region drawing stuff

        public bool BoundaryDefaultDrawsFill
        {
            // The fill flag defaults to false, while BoundaryDefaultDrawsLine below defaults to
            // true.
            get { return GetValue<bool>("BoundaryDefaultDrawsFill", false); }
            set { SetValue<bool>("BoundaryDefaultDrawsFill", false, value); }
        }


        public bool BoundaryDefaultDrawsLine
        {
            get { return GetValue<bool>("BoundaryDefaultDrawsLine", true); }
            set { SetValue<bool>("BoundaryDefaultDrawsLine", true, value); }
        }

        #endregion

        #region screenwriting preferences
        public bool IsSwDialogueBOPage
        {
            // Dialogue and scene each have BO and TON flags, all defaulting to true. They pair
            // with text properties whose defaults are the literal strings shown.
            get { return GetValue<bool>("IsSwDialogueBOPage", true); }
            set { SetValue<bool>("IsSwDialogueBOPage", true, value); }
        }
        public bool IsSwDialogueTONPage
        {
            get { return GetValue<bool>("IsSwDialogueTONPage", true); }
            set { SetValue<bool>("IsSwDialogueTONPage", true, value); }
        }
        public bool IsSwDialogueAutoChar
        {
            get { return GetValue<bool>("IsSwDialogueAutoChar", true); }
            set { SetValue<bool>("IsSwDialogueAutoChar", true, value); }
        }

        //scene page props
        public string SwSceneBOPageText
        {
            get { return GetValue<string>("SwSceneBOPageText", "(CONTINUED)"); }
            set { SetValue<string>("SwSceneBOPageText", "(CONTINUED)", value); }
        }

        public string SwSceneTONPageText
        {
            get { return GetValue<string>("SwSceneTONPageText", "CONTINUED"); }
            set { SetValue<string>("SwSceneTONPageText", "CONTINUED", value); }
        }

        public bool IsSwSceneBOPage
        {
            get { return GetValue<bool>("IsSwSceneBOPage", true); }
            set { SetValue<bool>("IsSwSceneBOPage", true, value); }
        }

        public bool IsSwSceneTONPage
        {
            get { return GetValue<bool>("IsSwSceneTONPage", true); }
            set { SetValue<bool>("IsSwSceneTONPage", true, value); }
        }

        /// <summary>
        /// Defaults to true and is stored under its own name like the flags above.
        /// </summary>
        public bool IsSceneContNoSwitch
        {
            get { return GetValue<bool>("IsSceneContNoSwitch", true); }
            set { SetValue<bool>("IsSceneContNoSwitch", true, value); }
        }

        public string SwDialogueBOPageText
        {
            get { return GetValue<string>("SwDialogueBOPageText", "(MORE)"); }
            set { SetValue<string>("SwDialogueBOPageText", "(MORE)", value); }
        }
        public string SwDialogueTONPageText
        {
            get { return GetValue<string>("SwDialogueTONPageText", "(cont'd)"); }
            set { SetValue<string>("SwDialogueTONPageText", "(cont'd)", value); }
        }

        #endregion

        #region screenwriting constrained strings
        public NMList<string> TransitionPrefixList
        {
            get;
            private set;
        }
        public string[] TransitionPrefixArray
        {
            get {
                // Loads once into transitionPrefixArray. The first read fetches the stored array
                // or the nine defaults, and later reads return the cached field, so changes
                // written to the store by other code are not picked up.
                if (transitionPrefixArray == null)
                {
                    transitionPrefixArray = GetArrayValue<string>("TransitionPrefixArray", new object[]{
                        "CUT TO:",
                        "FADE IN:",
                        "FADE OUT.",
                        "FADE TO:",
                        "DISSOLVE TO:",
                        "BACK TO:",
                        "MATCH CUT TO:",
                        "JUMP CUT TO:",
                        "FADE TO BLACK."
                    });
                }
                return transitionPrefixArray;
            }
            set
            {
                // Updates the cache before persisting so the getter and the store agree. The other
                // three array setters use the same order.
                transitionPrefixArray = value;
                SetArrayValue<string>("TransitionPrefixArray", value);
            }
        }
        /// <summary>
        /// Cache for TransitionPrefixArray; null means not yet loaded.
        /// </summary>
        string[] transitionPrefixArray = null;

        public NMList<string> CharacterExtensionList
        {
            get;
            private set;
        }
        public string[] CharacterExtensionArray
        {
            get {
                if (characterExtensionArray == null)
                {
                    // First read loads the stored array or these five defaults, then caches it.
                    characterExtensionArray = GetArrayValue<string>("CharacterExtensionArray", new object[]{
                        "(V.O.)",
                        "(O.S.)",
                        "(O.C.)",
                        "(CONT'D)",
                        "(SUBTITLE)"
                    });
                }
                return characterExtensionArray;
            }
            set
            {
                characterExtensionArray = value;
                SetArrayValue<string>("CharacterExtensionArray", value);
            }
        }
        /// <summary>
        /// Cache for CharacterExtensionArray; null means not yet loaded.
        /// </summary>
        string[] characterExtensionArray = null;
        
        public NMList<string> ScenePrefixList
        {
            get;
            private set;
        }
        public string[] ScenePrefixArray
        {
            get {
                if (scenePrefixArray == null)
                {
                    // Defaults are taken exactly as written, trailing spaces included.
                    scenePrefixArray = GetArrayValue<string>("ScenePrefixArray", new object[]{
                        "INT. ",
                        "EXT. ",
                        "I/E ",
                        "INT./EXT "
                    });
                }
                return scenePrefixArray;
            }
            set {
                scenePrefixArray = value;
                SetArrayValue<string>("ScenePrefixArray", value);
            }
        }
        /// <summary>
        /// Cache for ScenePrefixArray; null means not yet loaded.
        /// </summary>
        string[] scenePrefixArray = null;
        

        public NMList<string> SceneTimeList
        {
            get;
            private set;
        }
        public string[] SceneTimeArray
        {
            get {
                if (sceneTimeArray == null)
                {
                    // First read loads the stored array or these ten defaults, then caches it in
                    // sceneTimeArray.
                    sceneTimeArray = GetArrayValue<string>("SceneTimeArray", new object[]{
                        "DAY",
                        "NIGHT",
                        "LATER",
                        "MOMENTS LATER",
                        "CONTINUOUS",
                        "MORNING",
                        "AFTERNOON",
                        "EVENING",
                        "MAGIC HOUR",
                        "THE NEXT DAY"
                    });
                }
                return sceneTimeArray;
            }
            set {
                sceneTimeArray = value;
                SetArrayValue<string>("SceneTimeArray", value);
            }
        }
        /// <summary>
        /// Cache for SceneTimeArray; null means not yet loaded.
        /// </summary>
        string[] sceneTimeArray = null;
        #endregion

        #region control setting colors
        public System.Drawing.Color KnobColor
        {
	        // These are fixed colors with no setters and nothing stored: reads always give
	        // DarkGray here and Black below.
	        get { return Color.DarkGray;}
        }
        public System.Drawing.Color ControlDarkShadowColor
        {
	        get { return Color.Black;}
        }
        #endregion

        protected override int Upgrade(int currentVersion)
        {
            // Returns the version it is given, so this override makes no conversion. First-run
            // seeding happens in Initalize instead.
            return currentVersion;
        }

        protected void OnPropertyChanged(string name)
        {
            // Does nothing when no handler is attached. Otherwise it passes the name the setter
            // supplied, which has to match the property name for bound listeners to pick up the
            // change.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// Raised only by the setters that call OnPropertyChanged: CheckForUpdatesOnStartup,
        /// SaveBackup and the six font properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

    }
}
