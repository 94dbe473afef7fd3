internal sealed class HuffmanNode
{
    internal bool isLeaf;

    internal ushort symbol;

    internal HuffmanNode left;

    internal HuffmanNode right;
}
