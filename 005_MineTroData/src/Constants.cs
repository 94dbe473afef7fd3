/// <summary>
/// Localization keys of the numbering sequences.
/// </summary>
internal static class Constants
{
    internal const string SEQNAME_INTEGER = "SEQNAME_INTEGER";
}
