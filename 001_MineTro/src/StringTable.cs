/*
 * The obfuscator's string store of this assembly is not part of the sources. LookupString hands
 * back a stable token made from the number alone, so each string stays the same name wherever it
 * is written and read. It is no decoder: no original text is produced.
 */
internal static class StringTable
{
    internal static string LookupString(int id)
    {
        return "s" + id;
    }
}
