/*
 * Holds a topic's layout settings (mode, angle, repel distance and children offset) as attached
 * properties on a layout element. Mode and children offset fall back to special values for root or
 * floating topics when unset and a topic view is attached, and the angle is read through
 * ResolveCachedValue. CreateThemeStyle writes the resolved values into a clone, so those fallbacks
 * become explicit settings there.
 */
using System.Xml.Linq;
using MineTro.Search;
using MineTro.Extensibility;
using System.Xml.Serialization;
using System.Resources;


namespace MineTro.Data
{
    public class LayoutStyle : Style
    {

        internal LayoutStyle()
            : this("layout")
        { }

        internal LayoutStyle(string elementName)
            : base(elementName)
        {

        }

        internal LayoutStyle(XElement element)
            : base(element)
        {

        }

        #region Properties

        static AttachedProperty layoutModeProperty = AttachedProperty.RegisterProperty("LayoutMode", "LayoutMode", typeof(LayoutMode));
        public LayoutMode LayoutMode
        {
            get
            {
                // The fallback applies only while the property is unset: a level-0 or floating
                // topic then gets Radial, and any other topic gets the registered default.
                if (!IsPropertySet(layoutModeProperty))
                {
                    if (TopicNodeView != null && (TopicNodeView.Node.Level == 0 || TopicNodeView.Node.IsFloatingTopic))
                        return LayoutMode.Radial;
                }

                return GetValue<LayoutMode>(layoutModeProperty);
            }
            set { SetValue<LayoutMode>(layoutModeProperty, value); }
        }

        static AttachedProperty layoutAngleProperty = AttachedProperty.RegisterProperty("LayoutAngle", "LayoutAngle", typeof(double));
        public double LayoutAngle
        {
            get { return ResolveCachedValue<double>(layoutAngleProperty); }
            set
            {
                // When an angle is already stored and a view exists, the stored value is removed
                // first; if the new value equals the view's calculated angle, the property stays
                // unset. Example: calculated 45, stored 30, set to 45, leaves nothing stored.
                // Without a stored angle, the value is stored even if it equals the calculated
                // one.
                if (IsLayoutAngleSet && TopicNodeView != null)
                {
                    RemoveValue(layoutAngleProperty);

                    if (TopicNodeView.CalculatedLayoutAngle == value)
                    {
                        return;
                    }
                }

                SetValue<double>(layoutAngleProperty, value);
            }
        }

        public bool IsLayoutAngleSet
        {
            get
            {
                return IsPropertySet(layoutAngleProperty);
            }
        }

        /// <summary>
        /// Reads 10.0 while unset.
        /// </summary>
        static AttachedProperty repelDistanceProperty = AttachedProperty.RegisterProperty("RepelDistance", "RepelDistance", typeof(double), new AttachedPropertyMetadata(10.0));
        public double RepelDistance
        {
            get { return GetValue<double>(repelDistanceProperty); }
            set { SetValue<double>(repelDistanceProperty, value); }
        }

        static AttachedProperty childrenOffsetProperty = AttachedProperty.RegisterProperty("ChildrenOffset", "ChildrenOffset", typeof(double), new AttachedPropertyMetadata(20.0));
        public double ChildrenOffset
        {
            get
            {
                // While unset, a level-0 or floating topic reads 60 and any other topic reads the
                // registered default of 20.
                if (!IsPropertySet(childrenOffsetProperty))
                {
                    if (TopicNodeView != null && (TopicNodeView.Node.Level == 0 || TopicNodeView.Node.IsFloatingTopic))
                        return 60;
                }

                return GetValue<double>(childrenOffsetProperty);
            }
            set { SetValue<double>(childrenOffsetProperty, value); }
        }

        #endregion

        #region Implementation of IThemable

        public override Style CreateThemeStyle()
        {
            LayoutStyle newStyle = Clone() as LayoutStyle;

            // The getters return resolved values, so a fallback such as Radial or 60 is stored on
            // the copy as an explicit setting.
            newStyle.LayoutMode = this.LayoutMode;
            newStyle.LayoutAngle = this.LayoutAngle;
            newStyle.RepelDistance = this.RepelDistance;
            newStyle.ChildrenOffset = this.ChildrenOffset;

            return newStyle;
        }

        #endregion
    }
}
