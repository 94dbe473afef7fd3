using System;
using System.Text;

namespace MineTro.Utils.LicenseKey
{
    /// <summary>
    /// Base32 digits (A-Z, 2-7), five bits each, most significant bit first.
    /// </summary>
    public static class Base32
    {
        private const string Digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static bool IsDigit(char c)
        {
            return Digits.IndexOf(c) >= 0;
        }

        /// <exception cref="ArgumentException">c is not a base32 digit.</exception>
        public static int ToInt(char c)
        {
            int value = Digits.IndexOf(c);
            if (value < 0)
                throw new ArgumentException("Not a base32 digit.", "c");
            return value;
        }

        public static char ToChar(int value)
        {
            return Digits[value & 31];
        }

        /// <summary>
        /// Decodes the digits; bits left over after the last whole byte are dropped.
        /// </summary>
        public static byte[] ToByte(string str)
        {
            var result = new byte[str.Length * 5 / 8];
            int buffer = 0, bits = 0, index = 0;
            foreach (char c in str)
            {
                buffer = (buffer << 5) | ToInt(c);
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    if (index < result.Length)
                        result[index++] = (byte)(buffer >> bits);
                    buffer &= (1 << bits) - 1;
                }
            }
            return result;
        }

        public static string ToString(byte[] bytes)
        {
            var sb = new StringBuilder();
            int buffer = 0, bits = 0;
            foreach (byte b in bytes)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    bits -= 5;
                    sb.Append(ToChar(buffer >> bits));
                    buffer &= (1 << bits) - 1;
                }
            }
            if (bits > 0)
                sb.Append(ToChar(buffer << (5 - bits)));
            return sb.ToString();
        }
    }
}
