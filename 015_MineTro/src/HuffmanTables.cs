internal sealed class HuffmanTables
{
    internal HuffmanNode lengthTree;

    internal HuffmanNode distanceTree;
}
