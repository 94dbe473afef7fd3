using System;

namespace MineTro.Utils.LicenseKey {
    /// <summary>
    /// Defines how many bytes are generated for each license key part.
    /// </summary>
    public enum ByteSize {

        /// <summary>
        /// 4 bytes.
        /// </summary>
        Int32 = 4,

        /// <summary>
        /// 2 bytes.
        /// </summary>
        Int16 = 2,

        /// <summary>
        /// 1 byte.
        /// </summary>
        Int8 = 1
    }
}
