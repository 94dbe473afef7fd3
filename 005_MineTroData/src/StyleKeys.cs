namespace MineTro.Data
{
    /// <summary>
    /// Keys of the styles that themes match against.
    /// </summary>
    internal static class StyleKeys
    {
        /// <summary>
        /// The key of a node's topic style, the element name its view stores it under.
        /// </summary>
        internal const string TopicStyle = "TopicNodeStyle";
    }
}
