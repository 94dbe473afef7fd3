namespace MineTro.Data
{
    /// <summary>
    /// Names of the layout groups a topic can be placed in; no name means the first group.
    /// </summary>
    internal static class LayoutGroups
    {
        internal const string SecondGroup = "SecondGroup";
    }
}
