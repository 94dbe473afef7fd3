using System;
using System.IO;

internal sealed class Inflater
{
    public static void Decompress(Stream input, Stream output)
    {
        byte[] buffer = new byte[4096];
        Inflater.InflateReader reader = new Inflater.InflateReader(input);
        int num;
        while ((num = reader.Read(buffer, 0, buffer.Length)) > 0)
        {
            output.Write(buffer, 0, num);
        }
    }

    public sealed class InflateReader
    {
        private const int StoredBlock = 6;
        private const int FixedBlock = 7;
        private const int DynamicBlock = 3;
        private const int EndOfBlockSymbol = 256;
        private const int LastLengthSymbol = 285;

        private BitReader reader;
        private HuffmanTables tables;
        private bool lastBlock;
        private int storedRemaining;
        private long blockStart;
        private long blockEnd;
        private bool finished;
        private int copyLength;
        private bool endOfBlock;
        private SlidingWindow window = new SlidingWindow(32769);
        private int blockType = -1;
        private int copyDistance = -1;

        public InflateReader(Stream stream)
        {
            this.reader = new BitReader(stream);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0 || finished)
                return 0;
            int total = 0;
            while (total < count)
            {
                while (blockType < 0 && !finished)
                    finished = !ReadBlockHeader();
                if (finished)
                    break;
                int read = ReadBlock(buffer, offset + total, count - total);
                if (read > 0)
                    total += read;
                else
                    blockType = -1;
            }
            return total;
        }

        private bool ReadBlockHeader()
        {
            if (lastBlock)
                return false;
            blockStart = reader.bitPosition;
            lastBlock = reader.ReadBits(1) > 0;
            blockType = reader.ReadBits(4);
            if (blockType == StoredBlock)
            {
                reader.AlignToByte();
                storedRemaining = reader.ReadBits(16) ^ 8346;
                tables = null;
                endOfBlock = true;
            }
            else if (blockType == FixedBlock)
            {
                storedRemaining = 0;
                tables = DeflateTables.FixedTables;
                endOfBlock = false;
            }
            else if (blockType == DynamicBlock)
            {
                HuffmanEntry[] literalCodes;
                HuffmanEntry[] distanceCodes;
                ReadDynamicCodes(reader, out literalCodes, out distanceCodes);
                storedRemaining = 0;
                tables = DeflateTables.CreateTables(literalCodes, distanceCodes);
                endOfBlock = false;
            }
            blockEnd = reader.bitPosition;
            return true;
        }

        private int ReadBlock(byte[] buffer, int offset, int count)
        {
            int start = offset;
            if (blockType == StoredBlock)
            {
                if (storedRemaining > 0)
                {
                    int length = Math.Min(count, storedRemaining);
                    reader.ReadBytes(buffer, offset, length);
                    window.Write(buffer, offset, length);
                    storedRemaining -= length;
                    offset += length;
                }
            }
            else if (!endOfBlock)
            {
                if (copyLength > 0)
                    CopyMatch(buffer, ref offset, ref count);
                while (count > 0)
                {
                    int symbol = DecodeSymbol(reader, tables.lengthTree);
                    endOfBlock = symbol == EndOfBlockSymbol;
                    if (endOfBlock)
                        break;
                    if (symbol < 256)
                    {
                        buffer[offset++] = (byte)symbol;
                        window.WriteByte((byte)symbol);
                        count--;
                    }
                    else if (symbol <= LastLengthSymbol)
                    {
                        int length = ReadLength(reader, symbol);
                        int distance = ReadDistance(reader, tables.distanceTree);
                        copyDistance = distance;
                        copyLength = length;
                        CopyMatch(buffer, ref offset, ref count);
                    }
                }
            }
            blockEnd = reader.bitPosition;
            return offset - start;
        }

        private void CopyMatch(byte[] buffer, ref int offset, ref int count)
        {
            int length = Math.Min(copyLength, count);
            byte[] history = window.CopyHistory(copyDistance, Math.Min(length, copyDistance));
            count -= length;
            copyLength -= length;
            while (length > history.Length)
            {
                Array.Copy(history, 0, buffer, offset, history.Length);
                offset += history.Length;
                length -= history.Length;
                window.Write(history, 0, history.Length);
            }
            Array.Copy(history, 0, buffer, offset, length);
            offset += length;
            window.Write(history, 0, length);
        }

        public bool Skip(int count)
        {
            byte[] buffer = new byte[1024];
            int read;
            while (count > 0 && (read = Read(buffer, 0, Math.Min(1024, count))) > 0)
            {
                count -= read;
            }
            return count <= 0;
        }

        public void Drain()
        {
            byte[] buffer = new byte[1024];
            while (Read(buffer, 0, 1024) > 0)
            {
            }
        }

        private static int DecodeSymbol(BitReader bitReader, HuffmanNode node)
        {
            while (node != null && !node.isLeaf)
            {
                node = bitReader.ReadBits(1) > 0 ? node.right : node.left;
            }
            return node.symbol;
        }

        private static int ReadLength(BitReader bitReader, int symbol)
        {
            int length;
            int extraBits;
            DeflateTables.GetLengthBase(symbol, out length, out extraBits);
            if (extraBits > 0)
                return length + bitReader.ReadBits(extraBits);
            return length;
        }

        private static int ReadDistance(BitReader bitReader, HuffmanNode tree)
        {
            int code = DecodeSymbol(bitReader, tree);
            int distance = DeflateTables.DistanceBase[code];
            int extraBits = DeflateTables.DistanceExtraBits[code];
            if (extraBits > 0)
                return distance + bitReader.ReadBits(extraBits);
            return distance;
        }

        private void ReadDynamicCodes(BitReader bitReader, out HuffmanEntry[] literalCodes, out HuffmanEntry[] distanceCodes)
        {
            int literalCount = bitReader.ReadBits(5) + 257;
            int distanceCount = bitReader.ReadBits(5) + 1;
            int codeLengthCount = bitReader.ReadBits(4) + 4;
            int[] order = DeflateTables.CodeLengthOrder;
            int[] codeLengths = new int[19];
            for (int i = 0; i < codeLengthCount; i++)
            {
                codeLengths[order[i]] = bitReader.ReadBits(3);
            }
            HuffmanEntry[] codeLengthCodes = DeflateTables.CreateCodes(codeLengths);
            HuffmanNode codeLengthTree = DeflateTables.CreateTree(codeLengthCodes);
            int[] lengths = ReadCodeLengths(bitReader, codeLengthTree, literalCount + distanceCount);
            literalCodes = new HuffmanEntry[literalCount];
            for (int i = 0; i < literalCount; i++)
            {
                literalCodes[i].length = lengths[i];
            }
            DeflateTables.AssignCodes(literalCodes);
            distanceCodes = new HuffmanEntry[distanceCount];
            for (int i = 0; i < distanceCount; i++)
            {
                distanceCodes[i].length = lengths[i + literalCount];
            }
            DeflateTables.AssignCodes(distanceCodes);
        }

        private static int[] ReadCodeLengths(BitReader bitReader, HuffmanNode tree, int count)
        {
            int[] lengths = new int[count];
            int i = 0;
            while (i < count)
            {
                int symbol = DecodeSymbol(bitReader, tree);
                if (symbol < 16)
                {
                    lengths[i] = symbol;
                }
                else if (symbol == 16)
                {
                    int repeat = bitReader.ReadBits(2) + 3;
                    for (int r = 0; r < repeat; r++)
                    {
                        lengths[i + r] = lengths[i - 1];
                    }
                    i += repeat - 1;
                }
                else if (symbol == 17)
                {
                    int repeat = bitReader.ReadBits(3) + 3;
                    i += repeat - 1;
                }
                else if (symbol == 18)
                {
                    int repeat = bitReader.ReadBits(7) + 11;
                    i += repeat - 1;
                }
                i++;
            }
            return lengths;
        }
    }

    private sealed class BitReader
    {
        private uint bitBuffer;
        private int bitsUsed;
        private int bitCount;
        private Stream stream;
        internal long bitPosition;

        internal BitReader(Stream stream)
        {
            this.stream = stream;
        }

        internal int ReadBits(int count)
        {
            bitPosition += count;
            int needed = count - (bitCount - bitsUsed);
            while (needed > 0)
            {
                bitBuffer |= checked((uint)stream.ReadByte()) << bitCount;
                bitCount += 8;
                needed -= 8;
            }
            int result = (int)(bitBuffer >> bitsUsed) & ((1 << count) - 1);
            bitsUsed += count;
            if (bitCount == bitsUsed)
            {
                bitsUsed = bitCount = 0;
                bitBuffer = 0u;
            }
            else if (bitsUsed >= 8)
            {
                bitBuffer >>= bitsUsed;
                bitCount -= bitsUsed;
                bitsUsed = 0;
            }
            return result;
        }

        internal void AlignToByte()
        {
            if (bitCount != bitsUsed)
                bitPosition += bitCount - bitsUsed;
            bitCount = bitsUsed = 0;
            bitBuffer = 0u;
        }

        internal void ReadBytes(byte[] buffer, int offset, int count)
        {
            int read;
            while (count > 0 && (read = stream.Read(buffer, offset, count)) > 0)
            {
                bitPosition += read << 3;
                offset += read;
                count -= read;
            }
            if (count > 0)
                throw new EndOfStreamException();
        }
    }

    private sealed class SlidingWindow
    {
        private byte[] buffer;
        private int position;
        internal int windowSize;
        internal long totalWritten;

        internal SlidingWindow(int size)
        {
            windowSize = size;
            buffer = new byte[size];
        }

        internal void WriteByte(byte value)
        {
            buffer[position++] = value;
            if (position >= windowSize)
                position = 0;
            totalWritten++;
        }

        internal void Write(byte[] bytes, int offset, int count)
        {
            totalWritten += count;
            if (count >= windowSize)
            {
                Array.Copy(bytes, offset + count - windowSize, buffer, 0, windowSize);
                position = 0;
                return;
            }
            if (position + count > windowSize)
            {
                int first = windowSize - position;
                int rest = position + count - windowSize;
                Array.Copy(bytes, offset, buffer, position, first);
                Array.Copy(bytes, offset + first, buffer, 0, rest);
                position = rest;
                return;
            }
            Array.Copy(bytes, offset, buffer, position, count);
            position += count;
            if (position == windowSize)
                position = 0;
        }

        internal byte[] CopyHistory(int distance, int length)
        {
            byte[] result = new byte[length];
            if (position < distance)
            {
                int tail = distance - position;
                if (tail < length)
                {
                    Array.Copy(buffer, windowSize - tail, result, 0, tail);
                    Array.Copy(buffer, 0, result, tail, length - tail);
                }
                else
                {
                    Array.Copy(buffer, windowSize - tail, result, 0, length);
                }
            }
            else
            {
                Array.Copy(buffer, position - distance, result, 0, length);
            }
            return result;
        }
    }
}
