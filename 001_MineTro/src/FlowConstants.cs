/*
 * The fixed tables of the deflate format (RFC 1951) and the canonical Huffman trees that
 * Deflate.DeflateDecompressor decodes with. Codes are walked from their most significant bit, as
 * the decompressor reads them one bit at a time.
 */
internal static class FlowConstants
{
    internal static readonly int[] CodeLengthOrder = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

    internal static readonly int[] DistanceBase =
    {
        1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769,
        1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577
    };

    internal static readonly int[] DistanceExtraBits =
    {
        0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13
    };

    private static readonly int[] LengthBase =
    {
        3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258
    };

    private static readonly int[] LengthExtraBits =
    {
        0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0
    };

    internal static readonly HuffmanTree FixedTree = CreateFixedTree();

    /// <summary>
    /// Symbols 257 to 285 map to the base lengths 3 to 258 and their extra-bit counts.
    /// </summary>
    internal static void GetLengthBase(int symbol, out int baseLength, out int extraBits)
    {
        baseLength = LengthBase[symbol - 257];
        extraBits = LengthExtraBits[symbol - 257];
    }

    internal static CodeEntry[] CreateCodes(int[] lengths)
    {
        CodeEntry[] codes = new CodeEntry[lengths.Length];
        for (int i = 0; i < lengths.Length; i++)
        {
            codes[i].Length = lengths[i];
        }
        AssignCodes(codes);
        return codes;
    }

    /// <summary>
    /// Gives each entry with a non-zero length its canonical code: shorter codes first, and within
    /// one length in symbol order.
    /// </summary>
    internal static void AssignCodes(CodeEntry[] codes)
    {
        int[] lengthCount = new int[16];
        foreach (CodeEntry entry in codes)
        {
            lengthCount[entry.Length]++;
        }
        lengthCount[0] = 0;

        int[] nextCode = new int[16];
        int code = 0;
        for (int bits = 1; bits < 16; bits++)
        {
            code = (code + lengthCount[bits - 1]) << 1;
            nextCode[bits] = code;
        }

        for (int i = 0; i < codes.Length; i++)
        {
            if (codes[i].Length != 0)
            {
                codes[i].Code = nextCode[codes[i].Length]++;
            }
        }
    }

    internal static HuffmanNode CreateNode(CodeEntry[] codes)
    {
        HuffmanNode root = new HuffmanNode();
        for (int symbol = 0; symbol < codes.Length; symbol++)
        {
            int length = codes[symbol].Length;
            if (length == 0)
            {
                continue;
            }
            HuffmanNode node = root;
            for (int bit = length - 1; bit >= 0; bit--)
            {
                if (((codes[symbol].Code >> bit) & 1) != 0)
                {
                    node = node.Right ?? (node.Right = new HuffmanNode());
                }
                else
                {
                    node = node.Left ?? (node.Left = new HuffmanNode());
                }
            }
            node.IsLeaf = true;
            node.Symbol = (ushort)symbol;
        }
        return root;
    }

    internal static HuffmanTree CreateTree(CodeEntry[] literalCodes, CodeEntry[] distanceCodes)
    {
        return new HuffmanTree { Literals = CreateNode(literalCodes), Distances = CreateNode(distanceCodes) };
    }

    private static HuffmanTree CreateFixedTree()
    {
        int[] literalLengths = new int[288];
        for (int i = 0; i < 288; i++)
        {
            literalLengths[i] = i < 144 ? 8 : i < 256 ? 9 : i < 280 ? 7 : 8;
        }
        int[] distanceLengths = new int[30];
        for (int i = 0; i < 30; i++)
        {
            distanceLengths[i] = 5;
        }
        return CreateTree(CreateCodes(literalLengths), CreateCodes(distanceLengths));
    }
}
