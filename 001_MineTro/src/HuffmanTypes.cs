/// <summary>
/// Code entries and bit trees for Huffman decoding: a 1 bit goes Right, a 0 bit goes Left, until a
/// leaf yields its Symbol.
/// </summary>
internal struct CodeEntry
{
    public int Code;
    public int Length;
}

internal sealed class HuffmanNode
{
    internal bool IsLeaf;
    internal ushort Symbol;
    internal HuffmanNode Left;
    internal HuffmanNode Right;
}

internal sealed class HuffmanTree
{
    internal HuffmanNode Literals;
    internal HuffmanNode Distances;
}
