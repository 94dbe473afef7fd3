using System;

namespace MineTro.Utils.LicenseKey
{
	public class ByteConversion
	{
		/// <summary>
		/// Convert an array of bytes to a 32-bit unsigned integer.  This reads
		/// a 32-bit value.
		/// </summary>
		/// <param name="buf">buffer of bytes</param>
		/// <returns>uint</returns>
		public static uint ToUint(byte[] buf, int offset)
		{
			return ToUint(ByteSize.Int32, buf, offset);
		}

        public static void ToBytes(uint val, byte[] dst, int offset)
        {
            ToBytes(ByteSize.Int32, val, dst, offset);
        }

		/// <summary>
		/// Convert an array of bytes into a 32-bit unsigned integer.  The number
		/// of bytes to from the array is specified.
		/// </summary>
		/// <param name="size">Number of bytes to read</param>
		/// <param name="buf">buffer of bytes</param>
		/// <param name="offset">offset into the byte array to start reading at</param>
		/// <returns>unint value of read bytes</returns>
		public static uint ToUint(ByteSize size, byte[] buf, int offset)
		{
			uint ret = buf[offset];
            switch (size)
            {
                case ByteSize.Int8:
                    return ret;
                case ByteSize.Int16:
                    return ret = ((ret << 8) | buf[offset + 1]);
                default:
                    ret = ((ret << 8) | buf[offset + 1]);
                    ret = ((ret << 8) | buf[offset + 2]);
                    ret = ((ret << 8) | buf[offset + 3]);
                    return ret;
            }
		}

		/// <summary>
		/// Take an unsigned integer, and fill the destination buffer with the
		/// bytes of it, one byte at a time.  The destination buffer should be
		/// able to hold size bytes.
		/// </summary>
		/// <param name="size">Number of bytes to consume from the unsigned integer</param>
		/// <param name="val">32-bit unsigned integer to consume</param>
		/// <param name="dst">Destination buffer for the conversion</param>
		/// <param name="offset">Offset into the destination buffer to start writing</param>
		public static void ToBytes(ByteSize size, uint val, byte[] dst, int offset)
		{
			switch (size)
			{
				case ByteSize.Int32:
					dst[offset + 3] = (byte)(val % 256);
					val >>= 8;
					dst[offset + 2] = (byte)(val % 256);
					val >>= 8;
					goto case ByteSize.Int16;
				case ByteSize.Int16:
					dst[offset + 1] = (byte)(val % 256);
					val >>= 8;
					goto case ByteSize.Int8;
				case ByteSize.Int8:
					dst[offset] = (byte)(val % 256);
					break;
				default:
					break;
			}
		}
	}
}
