/// <summary>
/// Localization keys of the alphabetic numbering sequences.
/// </summary>
internal static class StringResources
{
    internal const string AlphabeticalNumbering = "AlphabeticalNumbering";

    internal const string UppercaseAlphabeticalNumbering = "UppercaseAlphabeticalNumbering";
}
