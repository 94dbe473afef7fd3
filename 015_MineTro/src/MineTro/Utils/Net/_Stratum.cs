namespace MineTro.Utils.Net {
    /// <summary>
    /// Represents stratum type.
    /// </summary>
    public enum _Stratum {
        /// <summary>
        /// Unspecified.
        /// </summary>
        Unspecified = 0,
        /// <summary>
        /// Primary reference.
        /// </summary>
        PrimaryReference = 1,
        /// <summary>
        /// Secondary reference.
        /// </summary>
        SecondaryReference = 2,
        /// <summary>
        /// Reserved.
        /// </summary>
        Reserved = 3
    }
}
