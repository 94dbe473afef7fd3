// The obfuscator's string store is missing: GetDecodedString returns a stable token made from the number only.
internal static class ResourceStrings
{
	internal static string GetDecodedString(int id)
	{
		return "#" + id;
	}
}
