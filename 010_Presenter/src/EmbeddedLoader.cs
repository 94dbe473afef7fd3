/*
 * The obfuscator's store of hidden strings, which did not ship. Each lookup answers a stable token
 * made from the string's number only; the hidden text is not decoded.
 */
internal static class EmbeddedLoader
{
    internal static string LookupString(int number)
    {
        return "#" + number;
    }
}
