namespace MineTro.Gui
{
    /// <summary>
    /// Messages shown by the map views, as keys of the localized text table.
    /// </summary>
    internal static class MessageDefinitions
    {
        public const string TargetTopicMessage = "The topic this link points to no longer exists.";
    }
}
