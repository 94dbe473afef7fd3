namespace MineTro.Data
{
    /// <summary>
    /// Represents the various properties associated with a topic view.
    /// </summary>
    public enum TopicViewProperty
    {
        /// <summary>
        /// Represents the fill.
        /// </summary>
        Fill,
        /// <summary>
        /// Represents the stroke.
        /// </summary>
        Stroke,
        /// <summary>
        /// Represents the background image.
        /// </summary>
        BackgroundImage
    }
}
