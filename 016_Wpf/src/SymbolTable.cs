internal class SymbolTable
{
	internal static System.Collections.Generic.Dictionary<string, int> NameIndex;
}
