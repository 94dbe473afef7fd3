using MineTro.Extensibility;

namespace MineTro.Data
{
    /// <summary>
    /// The attached properties that views compare a changed property with.
    /// </summary>
    public static class CoreData
    {
        /// <summary>
        /// Whether a slide is left out of the presentation.
        /// </summary>
        public static AttachedProperty Hidden
        {
            get { return PresentationSlide.IsHiddenProperty; }
        }
    }
}
