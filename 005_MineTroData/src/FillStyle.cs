using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Linq;
using MineTro.Extensibility;
using MineTro.Utils;

namespace MineTro.Data
{
    /// <summary>
    /// Contains logic for fill styles used by shape items.
    /// </summary>
    public class FillStyle : Style
    {
        #region Static members
        private static readonly AttachedProperty FillModeProperty;
        /// <summary>
        /// Gets the AttachedProperty that determines the solid fill color.
        /// </summary>
        public static readonly AttachedProperty SolidFillColorProperty;
        /// <summary>
        /// Gets the AttachedProperty that determines the (advanced) gradient fill.
        /// </summary>
        public static readonly AttachedProperty AdvancedGradientFillProperty;
        /// <summary>
        /// Gets the AttachedProperty that determines the simple gradient fill.
        /// </summary>
        public static readonly AttachedProperty SimpleGradientFillProperty;
        /// <summary>
        /// Gets the AttachedProperty that determines if the drawing item draws the fill.
        /// </summary>
        public static readonly AttachedProperty DrawsFillProperty;
        #endregion

        #region Private members
        static private readonly AttachedProperty TextureImageProperty;
        static internal readonly AttachedProperty DrawsGlassyEffectProperty;
        #endregion
        #region Constructors

        internal FillStyle() : this(PayloadLoader.LookupString(14512))
        {
        }

        internal FillStyle(string styleKey) : base(styleKey)
        {
        }

        internal FillStyle(XElement element) : base(element)
        {
        }
        static FillStyle()
        {
            FillModeProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(14060), PayloadLoader.LookupString(14071), typeof(FillMode), new AttachedPropertyMetadata(FillMode.Solid));
            SolidFillColorProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(12557), PayloadLoader.LookupString(4209), typeof(SolidColor),
                                       new AttachedPropertyMetadata(new SolidColor(new NMColor(Colors.Transparent))));
            AdvancedGradientFillProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(12562), PayloadLoader.LookupString(440), typeof(AdvancedGradientFill));
            SimpleGradientFillProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(12585), PayloadLoader.LookupString(404), typeof(SimpleGradientFill));
            DrawsFillProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(12602), PayloadLoader.LookupString(12620), typeof(bool), new AttachedPropertyMetadata(true));
            TextureImageProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(12645), PayloadLoader.LookupString(7005), typeof(TextureImage));
            DrawsGlassyEffectProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(12648), PayloadLoader.LookupString(12667), typeof(bool), new AttachedPropertyMetadata(false));
        }
        #endregion

        #region Public members
        /// <summary>
        /// Gets or sets the fill mode for the drawingItem.
        /// </summary>
        public FillMode FillMode
        {
            get { return GetStyleProperty<FillMode>(FillModeProperty); }
            set { SetStyleProperty<FillMode>(FillModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the solid fill color.
        /// </summary>
        public SolidColor SolidFillColor
        {
            get { return GetStyleProperty<SolidColor>(SolidFillColorProperty); }
            set { SetStyleProperty<SolidColor>(SolidFillColorProperty, value); }
        }

        /// <summary>
        /// Returns true if SolidFillColor was set on this object.
        /// </summary>
        public bool HasSolidFillColorSet
        {
            get { return IsPropertySet(SolidFillColorProperty); }
        }

        /// <summary>
        /// Gets or sets the (advanced) gradient fill.
        /// </summary>
        /// <remarks>Suports more than 2 gradient stops or stop offsets that do not describe a linear interpolation.</remarks>
        public AdvancedGradientFill AdvancedGradientFill
        {
            get { return GetStyleProperty<AdvancedGradientFill>(AdvancedGradientFillProperty); }
            set { SetStyleProperty<AdvancedGradientFill>(AdvancedGradientFillProperty, value); }
        }

        /// <summary>
        /// Gets or sets the simple gradient fill.
        /// </summary>
        public SimpleGradientFill SimpleGradientFill
        {
            get
            {
                return GetStyleProperty<SimpleGradientFill>(SimpleGradientFillProperty) 
                    ?? SimpleGradientFill.DefaultValue.Clone();
            }
            set { SetStyleProperty<SimpleGradientFill>(SimpleGradientFillProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the fill is drawn.
        /// </summary>
        public bool DrawsFill
        {
            get { return GetStyleProperty<bool>(DrawsFillProperty); }
            set { SetStyleProperty<bool>(DrawsFillProperty, value); }
        }

        /// <summary>
        /// Gets or sets the image that is drawn on the shape if the shape is drawn with FillMode Texture.
        /// </summary>
        public TextureImage TextureImage
        {
            get { return GetStyleProperty<TextureImage>(TextureImageProperty); }
            set { SetStyleProperty<TextureImage>(TextureImageProperty, value); }
        }

        /// <summary>
        /// Gets a list of external resources referenced by this property.
        /// </summary>
        public override IEnumerable<string> ResourcesInUse
        {
            get
            {
                if (HasTextureImage)
                {
                    yield return TextureImage.ImageRef;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether TextureImage is set.
        /// </summary>
        public bool HasTextureImage
        {
            get { return TextureImage != null && !String.IsNullOrEmpty(TextureImage.ImageRef); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the shape draws a glassy overlay to enhance 3D-Effect.
        /// </summary>
        public bool DrawsGlassyEffect
        {
            get { return GetStyleProperty<bool>(DrawsGlassyEffectProperty); }
            set { SetStyleProperty<bool>(DrawsGlassyEffectProperty, value); }
        }

        /// <summary>
        /// Overridden, does cheap removal of unused properties of this style (cf. AdvGradFill and SimpleGradFill)
        /// </summary>
        protected override void OnCommitData()
        {
            switch (FillMode)
            {
                case FillMode.SimpleGradient:
                    if (SimpleGradientFill == SimpleGradientFill.DefaultValue)
                    {
                        SimpleGradientFill = null;
                    }
                    break;
                case FillMode.AdvancedGradient:
                    if (AdvancedGradientFill == AdvancedGradientFill.DefaultValue)
                    {
                        AdvancedGradientFill = null;
                    }
                    break;
            }

            base.OnCommitData();
        }

        /// <summary>
        /// Overridden, creates a derived theme style for this family.
        /// </summary>
        /// <returns>This item's counterpart theme style.</returns>
        public override Style CreateThemeStyle()
        {
            FillStyle fillStyle = Clone() as FillStyle;

            fillStyle.FillMode = FillMode;
            if (SimpleGradientFill != null)
            {
                fillStyle.SimpleGradientFill = SimpleGradientFill.Clone();
            }
            if (AdvancedGradientFill != null)
            {
                fillStyle.AdvancedGradientFill = AdvancedGradientFill.Clone();
            }
            fillStyle.SolidFillColor = SolidFillColor;
            fillStyle.DrawsFill = DrawsFill;
            fillStyle.TextureImage = TextureImage != null ? TextureImage.Clone() : null;
            fillStyle.DrawsGlassyEffect = DrawsGlassyEffect;
            return fillStyle;
        }
        internal void CopyFrom(FillStyle refStyle)
        {
            FillMode = refStyle.FillMode;
            SimpleGradientFill = refStyle.SimpleGradientFill != null ? refStyle.SimpleGradientFill.Clone() : null;
            AdvancedGradientFill = refStyle.AdvancedGradientFill != null ? refStyle.AdvancedGradientFill.Clone() : null;
            SolidFillColor = refStyle.SolidFillColor;
            DrawsFill = refStyle.DrawsFill;
            TextureImage = refStyle.TextureImage != null ? refStyle.TextureImage.Clone() : null;
            DrawsGlassyEffect = refStyle.DrawsGlassyEffect;
        }
        #endregion
    }
}
