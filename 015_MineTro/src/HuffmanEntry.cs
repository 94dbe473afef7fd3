internal struct HuffmanEntry
{
    public int code;

    public int length;
}
