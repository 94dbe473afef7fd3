namespace MineTro.Globalization
{
    /// <summary>
    /// The names and localization keys of the file formats offered by the converters.
    /// </summary>
    internal static class Res
    {
        internal static class Strings
        {
            internal const string ProvidersFormatsRuby = "Ruby";
            internal const string ProvidersFormatsRubyDescription = "ProvidersFormatsRubyDescription";
        }
    }
}
