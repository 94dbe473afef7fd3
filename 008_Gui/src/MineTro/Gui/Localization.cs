namespace MineTro.Gui
{
    /// <summary>
    /// Texts shown by the map views, as keys of the localized text table.
    /// </summary>
    internal static class Localization
    {
        public const string U8SaveThemeMustNonEmptyName = "Please enter a name for the theme.";
    }
}
