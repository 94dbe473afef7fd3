/*
 * Stores how lines are coloured: a colouring mode, an explicit colour array, and rainbow angle,
 * alternation, saturation and brightness, each kept in a statically registered attached property.
 * Most getters resolve their value through GetThemeDefaultOrLocalValue, and most setters write
 * through SetDefaultOrLocalValue. ColoringMode is different: its setter writes the local value,
 * records an undo step for the IsCustomValueSet flag and then marks the value as custom.
 * CreateThemeStyle copies the resolved values into a clone and clears that flag, so the clone does
 * not count as custom.
 */
namespace MineTro.Data
{
    #region Using Directives

    #region System

    using System.Xml.Linq;

    #endregion

    #region MineTro

    using MineTro.Extensibility;
    using MineTro.Utils;

    #endregion

    #endregion

    public class ColoringModeStyle : Style
    {
        #region AttachedProperty Definitions

        /// <summary>
        /// Stored under the "LineColorMode" key. It defaults to Fixed when nothing is set.
        /// </summary>
        private static AttachedProperty ColoringModeProperty;

        /// <summary>
        /// Set to true whenever ColoringMode is assigned. Theme styles built by CreateThemeStyle
        /// reset it to false.
        /// </summary>
        private static AttachedProperty IsCustomValueSetProperty;

        /// <summary>
        /// The only one of these properties that is public, so code outside this class can refer to
        /// the colour-array property directly.
        /// </summary>
        public static AttachedProperty ColorArrayProperty;

        private static AttachedProperty RainbowAngleProperty;

        private static AttachedProperty RainbowAlternatingProperty;

        private static AttachedProperty RainbowSaturationProperty;

        private static AttachedProperty RainbowBrightnessProperty;

        /// <summary>
        /// Runs once, before the type is first used, and registers all seven properties. Defaults
        /// are given for mode (Fixed), angle (0.0), alternating (false), saturation (1.0) and
        /// brightness (1.0). The custom flag and the colour array are registered without metadata.
        /// </summary>
        static ColoringModeStyle()
        {
            #region Register ColoringModeProperty AttachedProperty

            ColoringModeProperty = AttachedProperty.RegisterProperty
                (
                "LineColorMode"
                , "L i n e  C o l o r  M o d e"
                , typeof(ColoringMode)
                , new AttachedPropertyMetadata(ColoringMode.Fixed)
                );

            #endregion

            #region Register IsCustomValueSetProperty AttachedProperty

            IsCustomValueSetProperty = AttachedProperty.RegisterProperty
                (
                "IsCustomValueSet"
                , "I s  C u s t o m  V a l u e  S e t"
                , typeof(bool)
                );

            #endregion

            #region Register ColorArrayProperty AttachedProperty

            ColorArrayProperty = AttachedProperty.RegisterProperty
                (
                "LineColorArray"
                , "L i n e  C o l o r  A r r a y"
                , typeof(NMColor[])
                );

            #endregion

            #region Register RainbowAngleProperty AttachedProperty

            RainbowAngleProperty = AttachedProperty.RegisterProperty
                (
                "RainbowAngle"
                , "R a i n b o w  A n g l e"
                , typeof(double)
                , new AttachedPropertyMetadata(0.0)
                );

            #endregion

            #region Register RainbowAlternatingProperty AttachedProperty

            RainbowAlternatingProperty = AttachedProperty.RegisterProperty
                (
                "RainbowAlternating"
                , "R a i n b o w  A l t e r n a t i n g"
                , typeof(bool)
                , new AttachedPropertyMetadata(false)
                );

            #endregion

            #region Register RainbowSaturationProperty AttachedProperty

            RainbowSaturationProperty = AttachedProperty.RegisterProperty
                (
                "RainbowSaturation"
                , "R a i n b o w  S a t u r a t i o n"
                , typeof(double)
                , new AttachedPropertyMetadata(1.0)
                );

            #endregion

            #region Register RainbowBrightnessProperty AttachedProperty

            RainbowBrightnessProperty = AttachedProperty.RegisterProperty
                (
                "RainbowBrightness"
                , "R a i n b o w  B r i g h t n e s s"
                , typeof(double)
                , new AttachedPropertyMetadata(1.0)
                );

            #endregion
        }

        #endregion

        #region Construction

        /// <summary>
        ///   Constructs a default instance of a <see cref="ColoringModeStyle" /> object.
        /// </summary>
        internal ColoringModeStyle() : this(SR.XmlNodeName.ColoringModeStyle)
        {
        }

        /// <summary>
        ///   Constructs a new instance of a <see cref="ColoringModeStyle" /> object.
        /// </summary>
        /// <param name="nodeName"> The name of the element node in the XML document. </param>
        internal ColoringModeStyle(string nodeName) : base(nodeName)
        {
        }

        /// <summary>
        ///   Constructs a new instance of a <see cref="ColoringModeStyle" /> object from an Xml node.
        /// </summary>
        /// <param name="node"> The XML node to construct the instance from. </param>
        internal ColoringModeStyle(XElement node) : base(node)
        {
        }

        #endregion

        #region Properties

        public ColoringMode ColoringMode
        {
            get
            {
                var coloringMode = this.GetThemeDefaultOrLocalValue<ColoringMode>(ColoringModeProperty);

                // Inherit is never returned from this getter. For example, a resolved value of
                // Inherit is reported as Fixed, so callers only have to handle concrete modes.
                return coloringMode == ColoringMode.Inherit ? ColoringMode.Fixed : coloringMode;
            }

            set
            {
                // Reads the locally stored mode, not the resolved value from the getter, so the
                // comparison below is against what this style itself holds.
                var originalValue = this.GetValue<ColoringMode>(ColoringModeProperty);
                // Captured before the flag is overwritten, so the undo step below can restore the
                // earlier state.
                var originalIsCustomValueSet = IsCustomValueSet;
                this.SetValue<ColoringMode>(ColoringModeProperty, value);
                // Registers the undo action before the flag changes, so undoing sets the flag back
                // to the value captured above rather than to true.
                UndoManager.Add(TopicNodeView, () => IsCustomValueSet = originalIsCustomValueSet);
                IsCustomValueSet = true;

                // Handles the case where the flag was off and the stored mode equals the new one.
                // The mode itself has not changed, so this branch raises a change for the mode
                // property directly; listeners then learn that the value is now custom.
                if (!originalIsCustomValueSet && originalValue == value)
                {
                    OnPropertyChanged(ColoringModeProperty);
                }
            }
        }

        /// <summary>
        /// A plain local value with no theme lookup and no undo record of its own.
        /// </summary>
        public bool IsCustomValueSet
        {
            get
            {
                return this.GetValue<bool>(IsCustomValueSetProperty);
            }

            set
            {
                this.SetValue<bool>(IsCustomValueSetProperty, value);
            }
        }

        /// <summary>
        /// May resolve to null. CreateThemeStyle checks for that before copying.
        /// </summary>
        public NMColor[] ColorArray
        {
            get
            {
                return this.GetThemeDefaultOrLocalValue<NMColor[]>(ColorArrayProperty);
            }

            set
            {
                this.SetDefaultOrLocalValue<NMColor[]>(ColorArrayProperty, value);
            }
        }

        public double RainbowAngle
        {
            get
            {
                return this.GetThemeDefaultOrLocalValue<double>(RainbowAngleProperty);
            }

            set
            {
                this.SetDefaultOrLocalValue<double>(RainbowAngleProperty, value);
            }
        }

        public bool RainbowAlternating
        {
            get
            {
                return this.GetThemeDefaultOrLocalValue<bool>(RainbowAlternatingProperty);
            }

            set
            {
                this.SetDefaultOrLocalValue<bool>(RainbowAlternatingProperty, value);
            }
        }

        public double RainbowSaturation
        {
            get
            {
                return this.GetThemeDefaultOrLocalValue<double>(RainbowSaturationProperty);
            }

            set
            {
                this.SetDefaultOrLocalValue<double>(RainbowSaturationProperty, value);
            }
        }

        public double RainbowBrightness
        {
            get
            {
                return this.GetThemeDefaultOrLocalValue<double>(RainbowBrightnessProperty);
            }

            set
            {
                this.SetDefaultOrLocalValue<double>(RainbowBrightnessProperty, value);
            }
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Builds a theme-level copy in which each value that was resolved on this style is written
        /// explicitly into the clone.
        /// </summary>
        public override Style CreateThemeStyle()
        {
            var themeStyle = Clone() as ColoringModeStyle;

            // Assigning through the ColoringMode setter sets the clone's IsCustomValueSet to true
            // and adds an undo step. This is why the flag is cleared only after all copying is
            // done.
            themeStyle.ColoringMode = ColoringMode;
            themeStyle.RainbowAngle = RainbowAngle;
            themeStyle.RainbowAlternating = RainbowAlternating;
            themeStyle.RainbowSaturation = RainbowSaturation;
            themeStyle.RainbowBrightness = RainbowBrightness;
            // Array.Clone makes a shallow copy. The clone gets its own array, but it holds the
            // same NMColor instances as this style.
            themeStyle.ColorArray = ColorArray == null ? null : ColorArray.Clone() as NMColor[];
            // Must stay after the ColoringMode assignment above, because that setter turns the
            // flag on; moving this line earlier would leave the theme style marked as custom.
            themeStyle.IsCustomValueSet = false;

            return themeStyle;
        }

        #endregion
    }
}
