/// <summary>
/// Root nodes of the literal/length and distance decoding trees for one block.
/// </summary>
internal sealed class HuffmanTables
{
	internal HuffmanNode Literal;

	internal HuffmanNode Distance;
}
