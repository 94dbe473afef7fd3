namespace MineTro.Data
{
    /// <summary>
    /// Represents the types of topic selections.
    /// </summary>
    public enum SelectTopicType
    {
        /// <summary>
        /// Selects top level siblings
        /// </summary>
        Siblings,

        /// <summary>
        /// Selects all top level topics.
        /// </summary>
        Children,

        /// <summary>
        /// Selects topics and all children
        /// </summary>
        Descendants

    }

}
