/// <summary>
/// Decoding tree node: leaves carry a Symbol, inner nodes branch Left/Right.
/// </summary>
internal sealed class HuffmanNode
{
	internal bool IsLeaf;

	internal ushort Symbol;

	internal HuffmanNode Left;

	internal HuffmanNode Right;
}
