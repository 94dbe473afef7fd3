/// <summary>
/// Values the rich text stores in place of a colour.
/// </summary>
internal static class Constants
{
    internal const string AUTOMATIC_COLOR = "$Automatic";
}
