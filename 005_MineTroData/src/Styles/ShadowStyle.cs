/*
 * Defines the shadow style: a draw flag, a radius, x and y offsets, and a colour, all registered
 * in the "Shadow" group. Radius and offsets default to 4.0, and the colour defaults to black with
 * alpha 77 of 255. Every accessor goes through the base style's inheritance-aware getter and
 * pruning setter.
 */
using System.Xml.Linq;
using MineTro.Extensibility;

namespace MineTro.Data.Styles
{
    public class ShadowStyle : Data.Style
    {
        private static AttachedProperty drawShadowProperty
            = AttachedProperty.RegisterProperty("DrawShadow", "Shadow", typeof(bool));
        private static AttachedProperty shadowRadiusProperty
            = AttachedProperty.RegisterProperty("ShadowRadius", "Shadow", typeof(double), new AttachedPropertyMetadata(4.0));
        private static AttachedProperty shadowXOffsetProperty
            = AttachedProperty.RegisterProperty("ShadowXOffset", "Shadow", typeof(double), new AttachedPropertyMetadata(4.0));
        private static AttachedProperty shadowYOffsetProperty
            = AttachedProperty.RegisterProperty("ShadowYOffset", "Shadow", typeof(double), new AttachedPropertyMetadata(4.0));
        public static AttachedProperty ColorProperty
            = AttachedProperty.RegisterProperty("ShadowColor", "Shadow", typeof(NMColor),
            new AttachedPropertyMetadata(new NMColor(System.Windows.Media.Color.FromArgb((byte)77, 0, 0, 0))));

        #region Constructor(s)
        internal ShadowStyle()
            : this("Shadow")
        { }

        internal ShadowStyle(string name)
            : base(name)
        { }


        internal ShadowStyle(XElement node)
            : base(node)
        { }
        #endregion

        #region Enclosed Properties
        public bool DrawShadow {
            get { return GetStyleProperty<bool>(drawShadowProperty); }
            set { SetStyleProperty<bool>(drawShadowProperty, value); }
        }

        public double Radius {
            get { return GetStyleProperty<double>(shadowRadiusProperty); }
            set { SetStyleProperty<double>(shadowRadiusProperty, value); }
        }

        public double XOffset {
            get { return GetStyleProperty<double>(shadowXOffsetProperty); }
            set { SetStyleProperty<double>(shadowXOffsetProperty, value); }
        }

        public double YOffset {
            get { return GetStyleProperty<double>(shadowYOffsetProperty); }
            set { SetStyleProperty<double>(shadowYOffsetProperty, value); }
        }

        public NMColor Color {
            get { return GetStyleProperty<NMColor>(ColorProperty); }
            set { SetStyleProperty<NMColor>(ColorProperty, value); }
        }
        #endregion

        /// <summary>
        /// Clones through XML, then assigns each resolved value explicitly, so values this style
        /// only inherits or takes from defaults are also written onto the copy, subject to
        /// SetStyleProperty's pruning.
        /// </summary>
        public override Data.Style CreateThemeStyle() {
            var s = this.Clone() as ShadowStyle;
            s.DrawShadow = this.DrawShadow;
            s.Radius = this.Radius;
            s.XOffset = this.XOffset;
            s.YOffset = this.YOffset;
            s.Color = this.Color;
            return s;
        }

        /// <summary>
        /// Copies resolved values, not raw stored ones. Each assignment goes through
        /// SetStyleProperty, so a value equal to what this style would inherit is not stored, and
        /// any local value for it is removed.
        /// </summary>
        internal void CopyFrom(ShadowStyle src) {
            this.DrawShadow = src.DrawShadow;
            this.Radius = src.Radius;
            this.XOffset = src.XOffset;
            this.YOffset = src.YOffset;
            this.Color = src.Color;
        }

    }
}
