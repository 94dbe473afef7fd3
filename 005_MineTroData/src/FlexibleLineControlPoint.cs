/*
 * Represents one bend point of a connector as four values that live in a backing store, not in
 * fields: an automatic-placement flag and three points. Each property reads and writes the store
 * through an attached property registered once in the static constructor, so that registration
 * must exist before any instance is used. CopyFrom carries all four values over from another
 * point.
 */
namespace MineTro.Data
{
    using MineTro.Extensibility;
    using System.Windows;

    public class FlexibleLineControlPoint : AttachedBaseObject
    {
        static FlexibleLineControlPoint()
        {
            // The flag is the only value registered with metadata, a default of true, so a point
            // with nothing stored yet reads as automatically placed. The three Point properties
            // are registered without metadata.
            IsAutomaticProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(15445), PayloadLoader.LookupString(15449), typeof(bool), new AttachedPropertyMetadata(true));
            VertexControlPointProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(14109), PayloadLoader.LookupString(3815), typeof(Point));
            PreviousSupportingControlPointProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(14126), PayloadLoader.LookupString(14159), typeof(Point));
            NextSupportingControlPointProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(14188), PayloadLoader.LookupString(14209), typeof(Point));
        }
        /// <summary>
        /// Node and store go straight to the base class, which keeps them; this class adds no state
        /// of its own.
        /// </summary>
        public FlexibleLineControlPoint(BaseObject node, XmlBackedDictionary store) : base(node, store)
        {
        }

        /// <summary>
        /// Copies the flag first and then the vertex and both handles, writing each value through
        /// its setter into this point's store.
        /// </summary>
        internal void CopyFrom(FlexibleLineControlPoint source)
        {
            bool Is = source.IsAutomatic;
            this.IsAutomatic = Is;
            this.VertexControlPoint = source.VertexControlPoint;
            this.PreviousSupportingControlPoint = source.PreviousSupportingControlPoint;
            this.NextSupportingControlPoint = source.NextSupportingControlPoint;
        }

        public static AttachedProperty IsAutomaticProperty;
        public bool IsAutomatic
        {
            get { return GetValue<bool>(IsAutomaticProperty); }
            set { SetValue(IsAutomaticProperty, value); }
        }

        public static AttachedProperty VertexControlPointProperty;
        public Point VertexControlPoint
        {
            get { return GetValue<Point>(VertexControlPointProperty); }
            set { SetValue(VertexControlPointProperty, value); }
        }

        public static AttachedProperty PreviousSupportingControlPointProperty;
        public Point PreviousSupportingControlPoint
        {
            get { return GetValue<Point>(PreviousSupportingControlPointProperty); }
            set { SetValue(PreviousSupportingControlPointProperty, value); }
        }

        public static AttachedProperty NextSupportingControlPointProperty;
        public Point NextSupportingControlPoint
        {
            get { return GetValue<Point>(NextSupportingControlPointProperty); }
            set { SetValue(NextSupportingControlPointProperty, value); }
        }
    }
}
