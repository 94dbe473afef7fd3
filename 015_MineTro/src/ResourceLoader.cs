/// <summary>
/// Looks up the strings that this assembly keeps hidden by number. The store itself is not
/// part of the sources, so each number stands for a stable token made from the number alone.
/// </summary>
internal static class ResourceLoader
{
    internal static string LookupString(int id)
    {
        return "#" + id;
    }
}
