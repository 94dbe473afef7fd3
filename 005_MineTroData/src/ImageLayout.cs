/*
 * Exposes an image's width, height, opacity, padding and stretch mode as typed properties over the
 * store handed to the constructor. A static constructor registers one AttachedProperty per
 * setting, once for the whole type. Every getter and setter passes that shared key to the
 * inherited GetValue or SetValue. The stretch mode is kept as text, so LayoutMode converts between
 * Stretch and string on each access through two private switch methods.
 */
namespace MineTro.Data
{
    using System.Windows;
    using System.Windows.Media;

    using MineTro.Extensibility;

    public class ImageLayout : AttachedBaseObject
    {
        #region Attached Properties

        /// <summary>
        /// These keys are static, so every instance shares them while reading and writing its own
        /// store. The static constructor assigns them before any instance is built or any property
        /// is reached.
        /// </summary>
        private static AttachedProperty AttachedPropertyWidth;
        private static AttachedProperty AttachedPropertyHeight;
        private static AttachedProperty AttachedPropertyOpacity;
        private static AttachedProperty AttachedPropertyPadding;
        private static AttachedProperty AttachedPropertyLayout;

        #endregion

        #region Construtors

        /// <summary>
        /// Parent and store go straight to the base class, and nothing here sets a value.
        /// </summary>
        public ImageLayout(AttachedBaseObject parent, XmlBackedDictionary store)
            : base(parent, store)
        {
        }

        #endregion

        #region Public Properties

        public double Width
        {
            get
            {
                return GetValue<double>(AttachedPropertyWidth);
            }

            set
            {
                SetValue<double>(AttachedPropertyWidth, value);
            }
        }

        public double Height
        {
            get
            {
                return GetValue<double>(AttachedPropertyHeight);
            }

            set
            {
                SetValue<double>(AttachedPropertyHeight, value);
            }
        }

        public double Opacity
        {
            get
            {
                return GetValue<double>(AttachedPropertyOpacity);
            }

            set
            {
                SetValue<double>(AttachedPropertyOpacity, value);
            }
        }

        public double Padding
        {
            get
            {
                return GetValue<double>(AttachedPropertyPadding);
            }

            set
            {
                SetValue<double>(AttachedPropertyPadding, value);
            }
        }

        /// <summary>
        /// Setting Stretch.None stores "Uniform", so it reads back as Stretch.Uniform.
        /// </summary>
        public Stretch LayoutMode
        {
            get
            {
                return StringToStretch(GetValue<string>(AttachedPropertyLayout));                
            }

            set
            {
                SetValue<string>(AttachedPropertyLayout, StretchToString(value));
            }
        }

        #endregion

        #region Private Methods

        private Stretch StringToStretch(string color)
        {
            // Matching is exact and case-sensitive, so null, "fill" or "None" all fall to the
            // default and give Stretch.Uniform.
            switch (color)
            {
                case "UniformToFill":
                    return Stretch.UniformToFill;
                case "Fill":
                    return Stretch.Fill;
                case "Uniform":
                    return Stretch.Uniform;
                default:
                    return Stretch.Uniform;
            }
        }

        private string StretchToString(Stretch color)
        {
            // Only three of the four Stretch values have a case. None, or any other integer cast
            // to Stretch, leaves the switch and gets the "Uniform" below.
            switch (color)
            {
                case Stretch.Uniform:
                    return "Uniform";
                case Stretch.Fill:
                    return "Fill";
                case Stretch.UniformToFill:
                    return "UniformToFill";
                default:
                    break;
            }

            return "Uniform";
        }

        #endregion

        #region Static Constructor

        static ImageLayout()
        {
            AttachedPropertyWidth = AttachedProperty.RegisterProperty("Width", "Behavior", typeof(double), new AttachedPropertyMetadata(double.NaN));
            AttachedPropertyHeight = AttachedProperty.RegisterProperty("Height", "Behavior", typeof(double), new AttachedPropertyMetadata(double.NaN));
            // Opacity and Padding get the same NaN default as the sizes. NaN is unequal to every
            // value, itself included, so tests against it need double.IsNaN.
            AttachedPropertyOpacity = AttachedProperty.RegisterProperty("Opacity", "Behavior", typeof(double), new AttachedPropertyMetadata(double.NaN));
            AttachedPropertyPadding = AttachedProperty.RegisterProperty("Padding", "Behavior", typeof(double), new AttachedPropertyMetadata(double.NaN));
            // This default is the string "Uniform" because the property is stored as text, and
            // StringToStretch turns it into Stretch.Uniform.
            AttachedPropertyLayout = AttachedProperty.RegisterProperty("Layout", "Behavior", typeof(string), new AttachedPropertyMetadata("Uniform"));
        }

        #endregion
    }
}
