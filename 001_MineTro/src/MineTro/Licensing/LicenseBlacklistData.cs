/*
 * Carries the three blacklist lists from Parse to the queries in LicenseBlacklist: exact licence
 * keys, reseller names matched against a licence's Region, and serial ranges. SerialKeyRange is a
 * plain pair of texts. Its meaning, Begin inclusive and End exclusive, comes from how
 * IsRevokedSerialKey compares them.
 */
namespace MineTro.Licensing
{
    /// <summary>
    /// A data structure that holds the blacklisted license keys, resellers, and serial key ranges.
    /// </summary>
    public class LicenseBlacklistData
    {
        /// <summary>
        /// Each array starts empty, so a new instance, such as the one returned when parsing fails,
        /// can be searched at once and simply matches nothing.
        /// </summary>
        private string[] _licenseKeys = new string[] {};
        private string[] _resellers = new string[] {};
        private SerialKeyRange[] _serialKeys = new SerialKeyRange[] { };

        /// <summary>
        /// Gets or sets the license keys to blacklist.
        /// </summary>
        /// <value>The license keys to blacklist.</value>
        public string[] LicenseKeys
        {
            get { return _licenseKeys; }
            set { _licenseKeys = value; }
        }

        /// <summary>
        /// Gets or sets the resellers to blacklist.
        /// </summary>
        /// <value>The resellers to blacklist.</value>
        public string[] Resellers
        {
            get { return _resellers; }
            set { _resellers = value; }
        }

        /// <summary>
        /// Gets or sets the serial number ranges to blacklist.
        /// </summary>
        /// <value>The serial numbers to blacklist.</value>
        public SerialKeyRange[] SerialKeys
        {
            get { return _serialKeys; }
            set { _serialKeys = value; }
        }
    }

    /// <summary>
    /// A class representing a range of serial numbers. 
    /// </summary>
    public struct SerialKeyRange
    {
        /// <summary>
        /// Because SerialKeyRange is a struct, a default value has both fields null. Parse builds
        /// ranges only through the constructor, with two non-empty values.
        /// </summary>
        private string _begin;
        private string _end;

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialKeyRange"/> struct.
        /// </summary>
        /// <param name="begin">The beginning of the range.</param>
        /// <param name="end">The end of the range.</param>
        public SerialKeyRange(string begin, string end)
        {
            _begin = begin;
            _end = end;
        }

        /// <summary>
        /// Gets or sets the beginning of the range.
        /// </summary>
        /// <value>The beginning of the range.</value>
        public string Begin
        {
            // Compared as text in ordinal order, ignoring case, not as a number.
            get { return _begin; }
            set { _begin = value; }
        }

        /// <summary>
        /// Gets or sets the end of the range.
        /// </summary>
        /// <value>The end of the range.</value>
        public string End
        {
            get { return _end; }
            set { _end = value; }
        }
    }
}
