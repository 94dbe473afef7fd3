using System;

namespace MineTro.Utils.LicenseKey
{
    /// <summary>
    /// Reads the bytes of a licence key from an offset as a number or a date.
    /// </summary>
    public class LicenceConverter
    {
        private static readonly DateTime Epoch = new DateTime(2000, 1, 1);
        private readonly LicenceKey _key;
        private readonly int _offset;

        public LicenceConverter(LicenceKey key, int offset)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            if (offset < 0 || offset >= key.KeyBytes.Length)
                throw new ArgumentOutOfRangeException("offset");
            _key = key;
            _offset = offset;
        }

        public byte Byte
        {
            get { return (byte)ByteConversion.ToUint(ByteSize.Int8, _key.KeyBytes, _offset); }
        }

        public int Short
        {
            get { return (int)ByteConversion.ToUint(ByteSize.Int16, _key.KeyBytes, _offset); }
        }

        public int Int
        {
            get { return (int)ByteConversion.ToUint(ByteSize.Int32, _key.KeyBytes, _offset); }
        }

        /// <summary>
        /// Two bytes counting the days since 1 January 2000; zero means no date.
        /// </summary>
        public DateTime? Date
        {
            get
            {
                int days = Short;
                return days == 0 ? (DateTime?)null : Epoch.AddDays(days);
            }
        }
    }
}
