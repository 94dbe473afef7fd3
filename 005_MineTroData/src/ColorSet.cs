namespace MineTro.Data
{
    #region Using Directives

    #region System

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Media;
    using System.Xml;
    using System.Xml.Linq;

    #endregion

    #region MineTro

    using MineTro.Extensibility;
    using MineTro.Utils.Drawing;
    using MineTro.Utils.Logging;

    #endregion

    #region Other Libraries
    #endregion

    #endregion

    public class ColorSet : BaseObject, IColorSetFontSet
    {
        #region Constants and Fields

        #region Constants

        /// <summary>
        ///   The format of a theme color formatted string.
        /// </summary>
        private const string ThemeNameFormat = "C{0}V{1}";

        /// <summary>
        ///   The value of a colour that is chosen automatically instead of taken from the set.
        /// </summary>
        public const string AUTOMATIC = "Automatic";

        #endregion

        #region Statics

        private static string[] ThemeColorStrings;

        /// <summary>
        ///   An array of theme color names of the first four base colors,
        ///   used when looking for a contrasting color.
        /// </summary>
        private static string[] ContrastColors;

        /// <summary>
        ///   An array of cached color objects built from the contrast colors.
        /// </summary>
        private static NMColor[] g_standardColorObjects;

        /// <summary>
        ///   The ID attached property.
        /// </summary>
        private static AttachedProperty IdProperty;

        /// <summary>
        ///   The name attached property.
        /// </summary>
        private static AttachedProperty NameProperty;

        /// <summary>
        ///   The base colors attached property.
        /// </summary>
        private static AttachedProperty BaseColorsProperty;

        // Variables used by the theme generation code. 
        // NOTE: these arrays are hardcoded for 5 steps of variation.
        private static double[] VariationForBlack;
        private static double[] VariationForDark;
        private static double[] VariationForMedium;
        private static double[] VariationForLight;
        private static double[] VariationForWhite;

        /// <summary>
        ///   The default color set.
        /// </summary>
        private static ColorSet DefaultColorSetInstance;

        #endregion

        #region Fields

        private Dictionary<string, Color> g_themeColors = new Dictionary<string, Color>();
        private bool _isBuiltInSet;

        #endregion

        #endregion

        #region Construction

        internal ColorSet(XElement node) : base(node)
        {
        }

        public static ColorSet CreateNewColorSet(string name, Color[] baseColors)
        {
            if (baseColors == null)
            {
                throw new System.ApplicationException(SR.g_GlobalResources.ColorSetBaseColorsCountMustBeExactly10);
            }

            if (baseColors.Length != 10)
            {
                throw new System.ApplicationException(SR.g_GlobalResources.ColorSetBaseColorsCountMustBeExactly10);
            }

            var returnSet = new ColorSet(baseColors);
            returnSet.Id = Guid.NewGuid().ToString();
            returnSet.Name = name;

            return returnSet;
        }

        #endregion

        #region Static Construction

        static ColorSet()
        {
            IdProperty = AttachedProperty.RegisterProperty
                (
                "Id"
                , "C o l o r S e t"
                , typeof(string)
                );

            NameProperty = AttachedProperty.RegisterProperty
                (
                "Name"
                , "N a m e"
                , typeof(string)
                );

            BaseColorsProperty = AttachedProperty.RegisterProperty
                (
                null
                , "B a s e  C o l o r s"
                , typeof(NMColor)
                );

            VariationForBlack = new[] { -0.5, -0.35, -0.25, -0.15, -0.05 };
            VariationForDark = new[] { -0.9, -0.75, -0.5, -0.25, -0.1 };
            VariationForMedium = new[] { -0.8, -0.6, -0.4, 0.25, 0.5 };
            VariationForLight = new[] { 0.1, 0.25, 0.5, 0.75, 0.9 };
            VariationForWhite = new[] { 0.05, 0.15, 0.25, 0.35, 0.5 };

            var themeColors = new List<string>();
            var validThemeColors = new List<string>();

            for (int i = 0; i < 10; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    themeColors.Add(ThemeNameFormat.FormatWith(i, j));
                    if (i < 4)
                    {
                        validThemeColors.Add(ThemeNameFormat.FormatWith(i, j));
                    }
                }
            }

            ThemeColorStrings = themeColors.ToArray();
            ContrastColors = validThemeColors.ToArray();

            DefaultColorSet = new ColorSet();
            DefaultColorSet.BaseColorObjects = new NMColor[]
                                                   {
                                                       new NMColor("#FFFFFFFF"),
                                                       new NMColor("#FF000000"),
                                                       new NMColor("#FFF9F1FB"),
                                                       new NMColor("#FFDA6A00"),
                                                       new NMColor("#FFEA9505"),
                                                       new NMColor("#FF3863A9"),
                                                       new NMColor("#FF4A352A"),
                                                       new NMColor("#FF572385"),
                                                       new NMColor("#FF1088AA"),
                                                       new NMColor("#FFF7630C")
                                                   };

            DefaultColorSet.Initialize();
            DefaultColorSet.Id = "default".ToLower();
            DefaultColorSet.Name = "DefaultColorSetName".Localize("Default");
            DefaultColorSet.IsBuiltInSet = true;
        }

        #endregion

        #region Properties

        public static ColorSet DefaultColorSet
        {
            get { return DefaultColorSetInstance; }
            private set { DefaultColorSetInstance = value; }
        }

        public static string[] ValidThemeColors
        {
            get
            {
                return ThemeColorStrings;
            }
        }

        public static NMColor[] ContrastColorsArray
        {
            get
            {
                return g_standardColorObjects ?? (
                           g_standardColorObjects = ColorSet.ContrastColors.Select(c => new NMColor(c))
                                                    .ToArray()
                       );
            }
        }

        #endregion

        #region Constructors

        public ColorSet(Color[] baseColors = null) : base(SR.XmlNodeName.ColorSet)
        {
            if (baseColors != null && baseColors.Length == 10)
            {
                BaseColorObjects = baseColors.Select(c => new NMColor(c)).ToArray();
            }

            Initialize();
        }

        public string Id
        {
            get
            {
                return this.GetValue<string>(IdProperty);
            }

            set
            {
                this.SetValue<string>(IdProperty, value);
            }
        }

        public string Name
        {
            get
            {
                return this.GetValue<string>(NameProperty);
            }

            set
            {
                this.SetValue<string>(NameProperty, value);
            }
        }

        public string DisplayName
        {
            get
            {
                return Name.Localize("Default");
            }
        }

        public bool IsBuiltInSet
        {
            get
            {
                return _isBuiltInSet;
            }

            set
            {
                _isBuiltInSet = value;
            }
        }

        /// <summary>
        ///   The base colors.
        /// </summary>
        private NMColor[] BaseColorObjects
        {
            get { return this.GetValue<NMColor[]>(BaseColorsProperty); }
            set { this.SetValue<NMColor[]>(BaseColorsProperty, value); }
        }

        public Color[] BaseColors
        {
            get { return BaseColorObjects != null ? BaseColorObjects.Select(c => c.GetColor(this)).ToArray() : null; }
        }

        public SolidColorBrush[] BaseColorBrushes
        {
            get
            {
                return BaseColorObjects.Select(c => new SolidColorBrush(c.GetColor(this))).ToArray();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        ///   Initializes the colors array.
        /// </summary>
        private void Initialize()
        {
            Color[] colors;
            if (BaseColors == null || BaseColors.Length != 10)
            {
                var defaultColors = new[]
                                     {
                                         CreateColorFromHsv(0, 0, 1),
                                         CreateColorFromHsv(0, 0, 0),
                                         CreateColorFromHsv(51, 0.05, 0.93),
                                         CreateColorFromHsv(213, 0.75, 0.49),
                                         CreateColorFromHsv(213, 0.58, 0.74),
                                         CreateColorFromHsv(2, 0.6, 0.75),
                                         CreateColorFromHsv(80, 0.52, 0.73),
                                         CreateColorFromHsv(267, 0.38, 0.64),
                                         CreateColorFromHsv(193, 0.62, 0.78),
                                         CreateColorFromHsv(27, 0.72, 0.97),
                                     };

                BaseColorObjects = defaultColors.Select(c => new NMColor(c)).ToArray();
                colors = defaultColors;
            }
            else
            {
                colors = BaseColors;
            }

            for (var i = 0; i < colors.Length; i++)
            {
                var baseColor = colors[i];
                g_themeColors["C{0}V{1}".FormatWith(i, 0)] = baseColor;

                for (var j = 1; j < 6; j++)
                {
                    var modifiedColor = GetColorVariation(baseColor.R, baseColor.G, baseColor.B, j - 1);
                    g_themeColors["C{0}V{1}".FormatWith(i, j)] = modifiedColor;
                }
            }
        }

        /// <summary>
        /// Creates a cloned copy of the color set.
        /// </summary>
        public ColorSet Clone()
        {
            var element = XElement.Parse(ToXml());
            return new ColorSet(element);
        }

        /// <summary>
        ///   Saves the ColorSet to the specified file path in XML format.
        /// </summary>
        /// <param name="filePath"> The file path to save the ColorSet at. </param>
        public void Save(string filePath)
        {
            CommitPluginData();
            PersistedData.Element.Save(filePath);
        }

        /// <summary>
        ///   Saves the ColorSet to the specified stream in XML format.
        /// </summary>
        /// <param name="stream"> The stream to save the ColorSet at. </param>
        public void Save(Stream stream)
        {
            CommitPluginData();
            using (var writer = XmlWriter.Create(stream))
            {
                PersistedData.Element.Save(writer);
            }
        }

        /// <summary>
        ///   Loads the ColorSet from an XML file located at the particular file path.
        /// </summary>
        /// <param name="filePath"> The file path to load from. </param>
        /// <returns> The ColorSet loaded from the specified path. </returns>
        public static ColorSet Load(string filePath)
        {
            return new ColorSet(XElement.Load(filePath));
        }

        /// <summary>
        ///   Loads the ColorSet from an XML file read from a stream (e.g. file on disk).
        /// </summary>
        /// <param name="stream"> The stream to load from. </param>
        /// <returns> The ColorSet loaded from the specified stream. </returns>
        public static ColorSet Load(Stream stream)
        {
            using (var reader = XmlReader.Create(stream))
            {
                return new ColorSet(XElement.Load(reader));
            }
        }

        /// <summary>
        ///   Converts from direct HSV values to media color.
        /// </summary>
        /// <param name="h"> Between 0 and 360 inclusive. </param>
        /// <param name="s"> Between 0 and 1 inclusive. </param>
        /// <param name="v"> Between 0 and 1 inclusive. </param>
        private static Color CreateColorFromHsv(double h, double s, double v)
        {
            var convertedH = h/360.0*255.0;
            var convertedS = s*255.0;
            var convertedV = v*255.0;
            return new HsvaColor((float) convertedH, (float) convertedS, (float) convertedV, 255f, HsvScalingMode.H255_S255_V255).ToMediaColor();
        }

        /// <summary>
        ///   Based on the provided color, returns the corresponding
        ///   color brightness.
        /// </summary>
        /// <param name="a"> The alpha value of the color, expected to be 1. </param>
        /// <param name="r"> The red color component. </param>
        /// <param name="g"> The green color component. </param>
        /// <param name="b"> The blue color component. </param>
        private static ColorBrightness GetColorBrightnessNotion(double a, double r, double g, double b)
        {
            if (a != 1.0)
            {
                Logger.Shared.Log(LogSeverity.Warning, SR.g_GlobalResources.MediaColorShouldNotHaveAlphaComponent);
            }

            const double toDarkThreshold = 0.15;
            const double toWhiteThreshold = 0.98;
            const double toLightThreshold = 0.85;

            var rgb = HspColor.FromRGB((float) r, (float) g, (float) b);
            var P = rgb.P;
            if (P < 0.02)
                return ColorBrightness.Black;

            if (P < toDarkThreshold)
                return ColorBrightness.Dark;

            if (P > toWhiteThreshold)
                return ColorBrightness.White;

            if (P > toLightThreshold)
                return ColorBrightness.Light;

            return ColorBrightness.Medium;
        }

        private static double[] VariationArrayForBrightness(ColorBrightness brightness)
        {
            switch (brightness)
            {
                case ColorBrightness.Black:
                    return ColorSet.VariationForBlack;
                case ColorBrightness.Dark:
                    return ColorSet.VariationForDark;
                case ColorBrightness.Medium:
                    return ColorSet.VariationForMedium;
                case ColorBrightness.Light:
                    return ColorSet.VariationForLight;
                case ColorBrightness.White:
                    return ColorSet.VariationForWhite;
                default:
                    Logger.Shared.Log(LogSeverity.Error, SR.g_GlobalResources.UnknownColorBrightness, brightness);
                    break;
            }

            // Return a safe value in case something went wrong
            return ColorSet.VariationForMedium;
        }

        private static double CorrectedBrightness(double v, int variation, ColorBrightness brightness)
        {
            var brightnessFactor = GetVariationFactor(brightness, variation);

            // A negative factor moves the value towards 1 by a share of the remaining range,
            // otherwise the value is scaled down; both results are clamped to 0..1
            if (brightnessFactor < 0.0)
            {
                var negatedFactor = Math.Abs(brightnessFactor);
                return ExtensionMethods.Clamp((1.0 - v)*negatedFactor + v, 0.0, 1.0);
            }
            return ExtensionMethods.Clamp((1.0 - brightnessFactor)*v, 0.0, 1.0);
        }


        private static double CorrectedSaturation(double s, int variation, ColorBrightness brightness)
        {
            switch (brightness)
            {
                // Really light colors keep their saturation
                case ColorBrightness.White:
                    return s;
            }

            var saturationFactor = GetVariationFactor(brightness, variation);

            // A positive factor raises the saturation depending on its current level,
            // a negative factor lowers it; both results are clamped to 0..1
            if (saturationFactor > 0.0)
            {
                if (s > 0.1)
                {
                    if (s < 0.4)
                    {
                        s *= 1.3;
                    }
                    else if (s < 0.6)
                    {
                        s = s*1.2;
                    }
                    else if (s < 0.85)
                    {
                        s = s*1.1;
                    }
                }
                return ExtensionMethods.Clamp(s, 0.0, 1.0);
            }

            var negatedFactor = Math.Abs(saturationFactor);

            if (brightness == ColorBrightness.Medium)
            {
                negatedFactor -= 0.2;
            }

            return ExtensionMethods.Clamp(s*(1.0 - negatedFactor), 0.0, 1.0);
        }

        private static double GetVariationFactor(ColorBrightness brightness, int variation)
        {
            double[] brightnessValues = ColorSet.VariationArrayForBrightness(brightness);
            return brightnessValues[variation];
        }

        public static Color GetColorVariation(byte baseR, byte baseG, byte baseB, int variation)
        {
            var hsvColor = ColorspaceConvertor.RgbaToHsva(baseR, baseG, baseB, 255f, HsvScalingMode.H255_S255_V255);

            var h = hsvColor.Hue/255f;
            var s = hsvColor.Saturation/255f;
            var v = hsvColor.Value/255f;

            var colorBrightness = GetColorBrightnessNotion(1.0, baseR/255.0, baseG/255.0, baseB/255.0);
            var newH = h;
            var newS = (float) ColorSet.CorrectedSaturation(s, variation, colorBrightness);
            var newV = (float) ColorSet.CorrectedBrightness(v, variation, colorBrightness);


            var resultColor = new HsvaColor(newH*255f, newS*255f, newV*255f, 255f, HsvScalingMode.H255_S255_V255);

            float a, r, g, b;
            resultColor.GetArgb(out a, out r, out g, out b);
            return Color.FromRgb((byte) r, (byte) g, (byte) b);
        }

        /// <summary>
        /// Used to check if a color string as contained by a style is already a media color, or 
        /// represents a theme color.
        /// </summary>
        /// <param name="color">The color string to evaluate.</param>
        /// <returns>The media color that the color string represents.</returns>
        public Color GetColor(string color)
        {

            if (g_themeColors.Count == 0)
            {
                Initialize();
            }

            if (String.IsNullOrEmpty(color))
            {
                return Colors.Transparent;
            }
            if (color.StartsWith("#"))
            {
                // Media color in string format
                byte? a;
                byte r,
                     g,
                     b;
                
                ColorHelper.ParseHtmlColorString(color, out a, out r, out g, out b);

                // Use full opacity when the string has no alpha component
                return Color.FromArgb(a.HasValue ? a.Value : (byte)255, r, g, b);
            } 

            string themeColor;
            byte themeColorAlpha;
            ParseThemeColor(color, out themeColor, out themeColorAlpha);

            if (!g_themeColors.ContainsKey(themeColor))
            {
                Logger.Shared.Log(LogSeverity.Error, SR.g_GlobalResources.Color_x_isNotAValue, color);
                return Colors.Transparent;
            }

            return GetColorWithAlpha(g_themeColors[themeColor], themeColorAlpha);

        }

        /// <summary>
        /// Used to set the alpha property of a color
        /// </summary>
        /// <param name="color">The color whose alpha is to be set.</param>
        /// <param name="alpha">The alpha component to be set.</param>
        /// <returns>The color with the alpha component.</returns>
        private Color GetColorWithAlpha(Color color, byte alpha)
        {
            return Color.FromArgb(alpha, color.R, color.G, color.B);
        }

        /// <summary>
        /// Splits a theme color string into:
        /// 1. A theme color string referenced in our g_themeColors members.
        /// 2. A theme color alpha ranging from 0 (transparent) to 255 (opaque).
        /// </summary>
        /// <param name="value">The theme color string to parse.</param>
        /// <param name="themeColor">The theme color without the alpha part.</param>
        /// <param name="themeColorAlpha">The alpha component of the theme color.</param>
        public static void ParseThemeColor(string value, out string themeColor, out byte themeColorAlpha)
        {
            int themeAlphaPosition = 7;
            int themeColorAlphaDefaultValue = 255;

            themeColor = value;
            themeColorAlpha = (byte) themeColorAlphaDefaultValue;

            if (value.Length != themeAlphaPosition)
            {
                return;
            }

            if (value[4] != 'A' && value[4] != 'a')
                return;

            themeColor = value.Substring(0, 4);
            themeColorAlpha = Convert.ToByte(string.Format("{0}", value.Substring(5)), 16);
        }

        /// <summary>
        /// Gets the perceived brightness of a color.
        /// </summary>
        /// <param name="color">The color object</param>
        /// <returns>Calculated brightness</returns>
        private double GetColorBrightness(NMColor color)
        {
            var mediaColor = color.GetColor(this);
            var hsp = HspColor.FromRGB(mediaColor.ScR, mediaColor.ScG, mediaColor.ScB);
            return hsp.P;
        }

        #region Colors

        /// <summary>
        /// Gets the color that has the opposite brigtness of this color.
        /// </summary>
        /// <param name="color">The color object</param>
        /// <returns>NMColor object representing the color in contrast</returns>
        public NMColor GetColorInContrastTo(NMColor color)
        {
            return GetColorInContrastTo(GetColorBrightness(color));
        }

        /// <summary>
        /// Gets the color that has the opposite brigtness of this color.
        /// </summary>
        /// <param name="color">The color object</param>
        /// <returns>Media.Color object representing the color in contrast</returns>
        public Color GetColorInContrastTo(Color color)
        {
            var hsp = HspColor.FromRGB(color.ScR, color.ScG, color.ScB);
            return GetColorInContrastTo(hsp.P).GetColor(this);
        }

        /// <summary>
        /// Returns color that has the opposite brigtness of this color.
        /// </summary>
        /// <param name="brightness">The brightness of the reference color</param>
        /// <returns>The color in contrast</returns>
        public NMColor GetColorInContrastTo(double brightness)
        {
            return ColorSet.ContrastColorsArray
                           .OrderBy(item => Math.Abs(GetColorBrightness(item) - brightness))
                           .Last();
        }
        #endregion

        /// <summary>
        /// Builds a theme color string from the theme color part of a color string and an alpha value.
        /// </summary>
        /// <param name="color">The theme color string.</param>
        /// <param name="alpha">The alpha component to use.</param>
        /// <returns>The theme color string with the given alpha component.</returns>
        internal static string NormalizeThemeColor(string color, byte alpha)
        {
            string themeColor;
            byte themeColorAlpha;
            ParseThemeColor(color, out themeColor, out themeColorAlpha);
            return string.Format("{0}A{1}", themeColor, alpha.ToString("X2"));
        }

        #endregion

        #region Enums

        public enum ColorBrightness
        {
            Black,
            Dark,
            Medium,
            Light,
            White,
        }

        #endregion
    }
}
