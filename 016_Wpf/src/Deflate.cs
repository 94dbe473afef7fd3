/*
 * Decompresses a bit stream of stored and Huffman-coded blocks into a caller's buffer. Inflater
 * pulls bits through BitReader and reads a block header whenever blockType is negative. It then
 * decodes that block until the block yields no bytes, and resets blockType so the next header is
 * read. Every byte produced, whether literal, stored or copied from a match, also goes into
 * OutputWindow, so later length/distance pairs can copy from recent output. State such as a
 * half-copied match survives between Read calls, so Read works with any buffer size.
 */
using System;
using System.IO;

internal sealed class Deflate
{
	public static void CopyStream(Stream input, Stream output)
	{
		byte[] buffer = new byte[4096];
		Inflater inflater = new Inflater(input);
		int read;
		// Read returns 0 only at the end of the stream, so this loop copies the whole decompressed
		// output.
		while ((read = inflater.Read(buffer, 0, buffer.Length)) > 0)
		{
			output.Write(buffer, 0, read);
		}
	}

	public sealed class Inflater
	{
		private BitReader reader;

		/// <summary>
		/// Holds the last 32769 output bytes; match distances are measured back from its write
		/// position.
		/// </summary>
		private OutputWindow window = new OutputWindow(32769);

		/// <summary>
		/// Negative means no block is open, and the next Read must parse a header first.
		/// </summary>
		private int blockType = -1;

		private int matchDistance = -1;

		private HuffmanTables tables;

		private bool isFinalBlock;

		private int storedRemaining;

		private long blockStart;

		private long position;

		private bool endOfStream;

		/// <summary>
		/// Bytes of the current match still to copy because the caller's buffer filled; they are
		/// finished at the start of the next Read.
		/// </summary>
		private int matchRemaining;

		/// <summary>
		/// True once the current block can give no more Huffman-coded output; stored blocks set it
		/// in the header, so only storedRemaining drives them.
		/// </summary>
		private bool endOfBlock;
		public Inflater(Stream input)
		{
			reader = new BitReader(input);
		}

		/// <summary>
		/// Fills up to count bytes, crossing block boundaries as needed; it returns fewer only when
		/// the stream has ended.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0 || endOfStream)
			{
				return 0;
			}
			int total = 0;
			while (total < count)
			{
				while (blockType < 0 && !endOfStream)
				{
					endOfStream = !ReadBlockHeader();
				}
				if (endOfStream)
				{
					break;
				}
				int read = InflateBlock(buffer, offset + total, count - total);
				// A block that yields nothing is finished, so clearing blockType makes the next
				// pass read a new header.
				if (read <= 0)
				{
					blockType = -1;
				}
				else
				{
					total += read;
				}
			}
			return total;
		}

		private bool ReadBlockHeader()
		{
			// The previous header carried the final flag, so there are no more blocks and the
			// stream ends.
			if (isFinalBlock)
			{
				return false;
			}
			blockStart = reader.BitPosition;
			isFinalBlock = reader.ReadBits(1) > 0;
			blockType = reader.ReadBits(3);
			if (blockType == 2)
			{
				reader.AlignToByte();
				// The stored length is the next 16 bits after byte alignment, XORed with a fixed
				// constant.
				int length = reader.ReadBits(16) ^ 26995;
				storedRemaining = length;
				tables = null;
				endOfBlock = true;
			}
			else if (blockType == 4)
			{
				storedRemaining = 0;
				// Type 4 reads no table data from the stream and takes its tables from bg.aig.
				tables = bg.aig;
				endOfBlock = false;
			}
			else if (blockType == 5)
			{
				HuffmanEntry[] literalCodes;
				HuffmanEntry[] distanceCodes;
				// Type 5 reads its code lengths from the stream before any block data.
				ReadDynamicTables(reader, out literalCodes, out distanceCodes);
				storedRemaining = 0;
				tables = bg.aiq(literalCodes, distanceCodes);
				endOfBlock = false;
			}
			position = reader.BitPosition;
			return true;
		}

		private int InflateBlock(byte[] buffer, int offset, int count)
		{
			int start = offset;
			if (blockType == 2)
			{
				if (storedRemaining > 0)
				{
					int length = Math.Min(count, storedRemaining);
					reader.ReadBytes(buffer, offset, length);
					window.Write(buffer, offset, length);
					storedRemaining -= length;
					count -= length;
					offset += length;
				}
			}
			else if (!endOfBlock)
			{
				// Finishes a match left over from the previous call before any new symbol is
				// decoded.
				if (matchRemaining > 0)
				{
					CopyMatch(buffer, ref offset, ref count);
				}
				while (count > 0)
				{
					int symbol = DecodeSymbol(reader, tables.Literal);
					// After symbol 256, endOfBlock stays set, so the next call returns 0 and Read
					// moves on to a new header.
					endOfBlock = symbol == 256;
					if (endOfBlock)
					{
						break;
					}
					if (symbol < 256)
					{
						buffer[offset++] = (byte)symbol;
						count--;
						window.WriteByte((byte)symbol);
					}
					else if (symbol <= 285)
					{
						// Symbols 257 to 285 start a match: an encoded length, then a distance
						// decoded with the distance tree.
						matchRemaining = DecodeLength(reader, symbol);
						matchDistance = DecodeDistance(reader, tables.Distance);
						CopyMatch(buffer, ref offset, ref count);
					}
				}
			}
			position = reader.BitPosition;
			return offset - start;
		}

		private void CopyMatch(byte[] buffer, ref int offset, ref int count)
		{
			// Copies at most count bytes of the match. When length exceeds distance, the source
			// overlaps the output, so a history chunk of distance bytes is repeated: distance 3
			// with length 7 fetches 3 bytes and writes them as 3, 3, then 1.
			int length = Math.Min(matchRemaining, count);
			byte[] history = window.ReadHistory(matchDistance, Math.Min(length, matchDistance));
			count -= length;
			matchRemaining -= length;
			while (length > history.Length)
			{
				System.Array.Copy((System.Array)history, 0, (System.Array)buffer, offset, history.Length);
				offset += history.Length;
				length -= history.Length;
				// Each chunk also goes into the window so that later matches can reach it.
				window.Write(history, 0, history.Length);
			}
			System.Array.Copy((System.Array)history, 0, (System.Array)buffer, offset, length);
			offset += length;
			window.Write(history, 0, length);
		}

		/// <summary>
		/// Decodes and discards count bytes; returns false if the stream ends first.
		/// </summary>
		public bool SkipBytes(int count)
		{
			int read;
			byte[] array = new byte[1024];
			while (count > 0 && (read = Read(array, 0, Math.Min(1024, count))) > 0)
			{
				count -= read;
			}
			return count <= 0;
		}

		/// <summary>
		/// Decodes and discards everything up to the end of the stream.
		/// </summary>
		public void Drain()
		{
			byte[] buffer = new byte[1024];
			while (Read(buffer, 0, 1024) > 0)
			{
			}
		}

		/// <summary>
		/// Walks from the root one bit at a time, 1 to Right and 0 to Left, until a leaf gives the
		/// symbol.
		/// </summary>
		private static int DecodeSymbol(BitReader reader, HuffmanNode node)
		{
			while (node != null && !node.IsLeaf)
			{
				int bit = reader.ReadBits(1);
				node = bit > 0 ? node.Right : node.Left;
			}
			return node.Symbol;
		}

		/// <summary>
		/// The length is baseLength plus extraBits further bits read as a number, or baseLength
		/// alone when extraBits is 0.
		/// </summary>
		private static int DecodeLength(BitReader reader, int symbol)
		{
			int baseLength;
			int extraBits;
			bg.ait(symbol, out baseLength, out extraBits);
			if (extraBits > 0)
			{
				return baseLength + reader.ReadBits(extraBits);
			}
			return baseLength;
		}

		/// <summary>
		/// Same scheme as DecodeLength, with base and extra-bit count indexed by the decoded
		/// distance symbol.
		/// </summary>
		private static int DecodeDistance(BitReader reader, HuffmanNode tree)
		{
			int symbol = DecodeSymbol(reader, tree);
			int baseDistance = bg.aik[symbol];
			int extraBits = bg.ail[symbol];
			if (extraBits > 0)
			{
				return baseDistance + reader.ReadBits(extraBits);
			}
			return baseDistance;
		}

		private void ReadDynamicTables(BitReader reader, out HuffmanEntry[] literalCodes, out HuffmanEntry[] distanceCodes)
		{
			// Header counts: 257 to 288 literal/length codes, 1 to 32 distance codes and 4 to 19
			// code-length codes.
			int literalCount = reader.ReadBits(5) + 257;
			int distanceCount = reader.ReadBits(5) + 1;
			int codeLengthCount = reader.ReadBits(4) + 4;
			int[] order = bg.aih;
			int[] codeLengths = new int[19];
			// Each 3-bit length goes to the slot named by the order table; slots past
			// codeLengthCount stay 0.
			for (int i = 0; i < codeLengthCount; i++)
			{
				codeLengths[order[i]] = reader.ReadBits(3);
			}
			HuffmanEntry[] codeLengthCodes = bg.aio(codeLengths);
			HuffmanNode codeLengthTree = bg.air(codeLengthCodes);
			// Literal and distance lengths arrive as one run, so a repeat code can cross from one
			// set into the other. They are split afterwards: literalCount 260 and distanceCount 2
			// give 262 lengths, the last two for distances.
			int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);
			literalCodes = new HuffmanEntry[literalCount];
			for (int i = 0; i < literalCount; i++)
			{
				// At this point Code holds each symbol's code length.
				literalCodes[i].Code = lengths[i];
			}
			bg.aip(literalCodes);
			distanceCodes = new HuffmanEntry[distanceCount];
			for (int i = 0; i < distanceCount; i++)
			{
				distanceCodes[i].Code = lengths[i + literalCount];
			}
			bg.aip(distanceCodes);
		}

		/// <summary>
		/// Symbols 0 to 15 are lengths; 16 repeats the previous length 3 to 6 times; 17 and 18 skip
		/// 3 to 10 and 11 to 138 entries, which stay 0 from the new array.
		/// </summary>
		private static int[] ReadCodeLengths(BitReader reader, HuffmanNode tree, int count)
		{
			int[] lengths = new int[count];
			int i = 0;
			while (i < count)
			{
				int symbol = DecodeSymbol(reader, tree);
				if (symbol < 16)
				{
					lengths[i] = symbol;
				}
				else if (symbol == 16)
				{
					int repeat = reader.ReadBits(2) + 3;
					for (int r = 0; r < repeat; r++)
					{
						lengths[i + r] = lengths[i - 1];
					}
					// i moves by repeat - 1 here and by 1 more below: a 16 with extra bits 1 fills
					// 4 entries and advances i by 4.
					i += repeat - 1;
				}
				else if (symbol == 17)
				{
					int repeat = reader.ReadBits(3) + 3;
					i += repeat - 1;
				}
				else if (symbol == 18)
				{
					int repeat = reader.ReadBits(7) + 11;
					i += repeat - 1;
				}
				i++;
			}
			return lengths;
		}
	}

	/// <summary>
	/// Reads bits least-significant first from a byte stream, keeping the unused bits of loaded
	/// bytes in bitBuffer.
	/// </summary>
	private sealed class BitReader
	{
		private uint bitBuffer;

		private int bitsConsumed;

		private int bitsAvailable;

		private Stream stream;

		/// <summary>
		/// Total bits consumed, including bits dropped by AlignToByte and whole bytes taken by
		/// ReadBytes.
		/// </summary>
		internal long BitPosition;
		internal BitReader(Stream input)
		{
			stream = input;
		}

		internal int ReadBits(int count)
		{
			BitPosition += count;
			// Loads only as many whole bytes as the request lacks, so fewer than 8 unused bits
			// remain afterwards. At end of input ReadByte returns -1, and the checked conversion
			// throws OverflowException.
			for (int needed = count - (bitsAvailable - bitsConsumed); needed > 0; needed -= 8)
			{
				bitBuffer |= checked((uint)stream.ReadByte()) << bitsAvailable;
				bitsAvailable += 8;
			}
			// Example: with 3 bits left and 5 requested, one byte is loaded above them, and bits
			// bitsConsumed to bitsConsumed + 4 are returned.
			int result = (int)(bitBuffer >> bitsConsumed) & ((1 << count) - 1);
			bitsConsumed += count;
			if (bitsAvailable == bitsConsumed)
			{
				bitsConsumed = (bitsAvailable = 0);
				bitBuffer = 0u;
			}
			else if (bitsConsumed >= 8)
			{
				// Shifting out the consumed whole bytes keeps the 32-bit buffer from filling up.
				bitBuffer >>= bitsConsumed;
				bitsAvailable -= bitsConsumed;
				bitsConsumed = 0;
			}
			return result;
		}

		/// <summary>
		/// Drops the unread bits of the current byte and counts them in BitPosition, so the next
		/// read starts on a byte boundary.
		/// </summary>
		internal void AlignToByte()
		{
			if (bitsAvailable != bitsConsumed)
			{
				BitPosition += bitsAvailable - bitsConsumed;
			}
			bitsAvailable = (bitsConsumed = 0);
			bitBuffer = 0u;
		}

		/// <summary>
		/// Reads bytes straight from the stream, so the bit buffer must be empty, as AlignToByte
		/// leaves it; BitPosition grows by eight for each byte actually read.
		/// </summary>
		internal void ReadBytes(byte[] buffer, int offset, int count)
		{
			int num;
			while (count > 0 && (num = stream.Read(buffer, offset, count)) > 0)
			{
				BitPosition += num << 3;
				offset += num;
				count -= num;
			}
			if (count > 0)
			{
				throw new EndOfStreamException();
			}
		}
	}

	/// <summary>
	/// Circular buffer of the most recent output; position is the next write slot and wraps to 0 at
	/// WindowSize.
	/// </summary>
	private sealed class OutputWindow
	{
		private byte[] buffer;

		private int position;

		internal int WindowSize;

		internal long TotalWritten;
		internal OutputWindow(int size)
		{
			WindowSize = size;
			buffer = new byte[size];
		}

		internal void WriteByte(byte value)
		{
			buffer[position++] = value;
			if (position >= WindowSize)
			{
				position = 0;
			}
			TotalWritten++;
		}

		internal void Write(byte[] data, int offset, int count)
		{
			TotalWritten += count;
			// Only the last WindowSize bytes can be reached later, so a larger write keeps just
			// those.
			if (count >= WindowSize)
			{
				System.Array.Copy((System.Array)data, offset + count - WindowSize, (System.Array)buffer, 0, WindowSize);
				position = 0;
				return;
			}
			// Example with WindowSize 10, position 8 and count 5: 2 bytes go to slots 8-9, 3 go to
			// slots 0-2, and position becomes 3.
			if (position + count > WindowSize)
			{
				int firstPart = WindowSize - position;
				int secondPart = position + count - WindowSize;
				System.Array.Copy((System.Array)data, offset, (System.Array)buffer, position, firstPart);
				System.Array.Copy((System.Array)data, offset + firstPart, (System.Array)buffer, 0, secondPart);
				position = secondPart;
				return;
			}
			System.Array.Copy((System.Array)data, offset, (System.Array)buffer, position, count);
			position += count;
			if (position == WindowSize)
			{
				position = 0;
			}
		}

		/// <summary>
		/// Returns length bytes starting distance bytes before position, wrapping to the end when
		/// that start is before slot 0. With WindowSize 10, position 2, distance 5 and length 4, it
		/// copies slots 7-9, then slot 0. CopyMatch keeps length at most distance, so the read
		/// never passes position.
		/// </summary>
		internal byte[] ReadHistory(int distance, int length)
		{
			byte[] result = new byte[length];
			if (position < distance)
			{
				int wrapped = distance - position;
				if (wrapped < length)
				{
					System.Array.Copy((System.Array)buffer, WindowSize - wrapped, (System.Array)result, 0, wrapped);
					System.Array.Copy((System.Array)buffer, 0, (System.Array)result, wrapped, length - wrapped);
				}
				else
				{
					System.Array.Copy((System.Array)buffer, WindowSize - wrapped, (System.Array)result, 0, length);
				}
			}
			else
			{
				System.Array.Copy((System.Array)buffer, position - distance, (System.Array)result, 0, length);
			}
			return result;
		}
	}
}
