using System;
using System.Linq;
using System.Text;

namespace MineTro.Utils.LicenseKey
{
    public class LicenceKey
    {
        internal byte[] KeyBytes = new byte[15];

        public LicenceKey()
        {
        }

        /// <exception cref="T:System.ArgumentNullException">Buffer is null.</exception>
        /// <param name="buffer">A 15-bytes long buffer that is copied as entire base.</param>
        public LicenceKey(byte[] buffer)
        {
            // populate the input
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (buffer.Length != 15)
                throw new ArgumentException("buffer is not a valid key.", "buffer");

            KeyBytes = buffer;
        }

        /// <exception cref="T:System.ArgumentNullException">Str is null or empty.</exception>
        /// <exception cref="T:System.ArgumentException">Str has invalid characters or invalid checksum</exception>
        /// <param name="str">A valid base32 string. </param>
        public LicenceKey(string str)
        {
            // input can not be null or empty
            if (string.IsNullOrEmpty(str) || str.Trim().Length == 0)
                throw new ArgumentNullException("str");
            str = str.Trim();

            // check if the string has valid format.
            StringBuilder sb = new StringBuilder();
            int sum = 0;
            foreach (char chr in str)
            {
                if (char.IsWhiteSpace(chr) || chr == '-')
                    continue;

                sum ^= Base32.ToInt(Char.ToUpper(chr));
                sb.Append(chr);
            }

            // invalid checksum
            if (sum != 0)
                throw new ArgumentException("Key has invalid checksum.");

            // remove checksum
            sb.Length = sb.Length - 1;

            // fill the key.
            this.KeyBytes = Base32.ToByte(sb.ToString());
            if (KeyBytes.Length != 15)
                throw new ArgumentException("str is not a valid base32.", "str");
        }


        /// <summary>
        /// Checks if the given string is a valid key.
        /// </summary>
        /// <param name="str">The string that supposedly contains the base32 string.</param>
        public static bool IsLicenseKey(string str)
        {
            // input can not be null or empty
            if (string.IsNullOrEmpty(str) || str.Trim().Length == 0)
                return false;

            // check if the string has valid format.
            StringBuilder sb = new StringBuilder();
            int sum = 0;
            string t = str.Trim();
            foreach (char chr in t)
            {
                if (char.IsWhiteSpace(chr) || chr == '-')
                    continue;

                char c = Char.ToUpper(chr);
                if (!Base32.IsDigit(c))
                    return false;

                sum ^= Base32.ToInt(c);
                sb.Append(c);
            }

            // invalid checksum
            if (sum != 0)
                return false;

            if (sb.Length == 0)
                return false;

            // remove checksum
            sb.Length = sb.Length - 1;

            // fill the key.
            byte[] bytes = Base32.ToByte(sb.ToString());
            return bytes.Length == 15;
        }

        /// <summary>
        /// 15-bytes (120 bits) length buffer.
        /// </summary>
        public byte[] Bytes
        {
            get { return KeyBytes; }
        }

        /// <summary>
        /// Encrypts the base using the given key.
        /// </summary>
        /// <param name="key"></param>
        public void Encrypt(TeaKey key)
        {
            key.Encrypt15(this.KeyBytes);
        }

        /// <summary>
        /// Decrypts the base using the given key.
        /// </summary>
        /// <param name="key"></param>
        public void Decrypt(TeaKey key)
        {
            key.Decrypt15(this.KeyBytes);
        }

        /// <summary>
        /// Computes the XOR checksum.
        /// </summary>
        /// <param name="excludeOffset">The excluded offset.</param>
        public byte Checksum(int excludeOffset)
        {
            byte sum = 0;
            for (int i = 0; i < KeyBytes.Length; i++)
            {
                if (i == excludeOffset)
                    continue;

                sum ^= KeyBytes[i];
            }

            return sum;
        }

        /// <summary>
        /// Provides conversion routines from license key to any other data forms.
        /// </summary>
        /// <param name="offset">The offset.</param>
        public LicenceConverter this[int offset]
        {
            get { return new LicenceConverter(this, offset); }
        }

        public override string ToString()
        {
            string str = Base32.ToString(KeyBytes);
            StringBuilder sb = new StringBuilder();
            int sum = 0;

            for (int i = 0; i < str.Length; i++)
            {
                if (i % 5 == 0 && i > 0)
                {
                    sb.Append('-');
                }

                char c = str[i];
                sb.Append(c);
                sum ^= Base32.ToInt(c);
            }

            sb.Append(Base32.ToChar(sum));
            return sb.ToString();
        }
    }
}
