namespace MineTro.Data
{
    /// <summary>
    /// The entry names inside saved theme and document packages.
    /// </summary>
    internal static class PersistedData
    {
        internal const string ThemeContentsPath = "theme.xml";

        internal const string ThemeMapResourcesPath = "resources.xml";

        internal const string DocumentContentsPath = "document.xml";

        internal const string DocumentResourcesPath = "resources.xml";

        internal const string MetadataPath = "metadata.xml";
    }
}
