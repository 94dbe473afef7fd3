namespace MineTro.Data
{
    using System.Xml.Linq;

    using MineTro.Extensibility;

    /// <summary>
    /// The shape of a topic boundary: its type, the margin around the enclosed topics and the
    /// corner amount of chamfered boxes.
    /// </summary>
    public class BoundaryShapeStyle : Style
    {
        private static readonly AttachedProperty BoundaryTypeProperty = AttachedProperty.RegisterProperty("BoundaryType", "BoundaryType", typeof(BoundaryType), new AttachedPropertyMetadata(BoundaryType.Round));

        private static readonly AttachedProperty BoundaryMarginProperty = AttachedProperty.RegisterProperty("BoundaryMargin", "BoundaryMargin", typeof(double), new AttachedPropertyMetadata(10.0));

        private static readonly AttachedProperty BoundaryCornerAmountProperty = AttachedProperty.RegisterProperty("BoundaryCornerAmount", "BoundaryCornerAmount", typeof(double), new AttachedPropertyMetadata(5.0));

        private static readonly AttachedProperty CloudSeedIndexProperty = AttachedProperty.RegisterProperty("CloudSeedIndex", "CloudSeedIndex", typeof(int), new AttachedPropertyMetadata(0));

        internal BoundaryShapeStyle(string name) : base(name) { }

        internal BoundaryShapeStyle(XElement node) : base(node) { }

        public BoundaryType BoundaryType
        {
            get { return GetStyleProperty<BoundaryType>(BoundaryTypeProperty); }
            set { SetStyleProperty(BoundaryTypeProperty, value); }
        }

        public double BoundaryMargin
        {
            get { return GetStyleProperty<double>(BoundaryMarginProperty); }
            set { SetStyleProperty(BoundaryMarginProperty, value); }
        }

        public double BoundaryCornerAmount
        {
            get { return GetStyleProperty<double>(BoundaryCornerAmountProperty); }
            set { SetStyleProperty(BoundaryCornerAmountProperty, value); }
        }

        public int CloudSeedIndex
        {
            get { return GetStyleProperty<int>(CloudSeedIndexProperty); }
            set { SetStyleProperty(CloudSeedIndexProperty, value); }
        }

        internal void CopyPropertiesFrom(BoundaryShapeStyle style)
        {
            BoundaryType = style.BoundaryType;
            BoundaryMargin = style.BoundaryMargin;
            BoundaryCornerAmount = style.BoundaryCornerAmount;
            CloudSeedIndex = style.CloudSeedIndex;
        }
    }
}
