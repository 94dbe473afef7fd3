namespace MineTro.Utils.Net {
    /// <summary>
    /// Represents a NTP mode.
    /// </summary>
    public enum _Mode {
        /// <summary>
        /// Symmetric active.
        /// </summary>
        SymmetricActive,
        /// <summary>
        /// Symmetric pasive.
        /// </summary>
        SymmetricPassive,
        /// <summary>
        /// Client.
        /// </summary>
        Client,
        /// <summary>
        /// Server.
        /// </summary>
        Server,
        /// <summary>
        /// Broadcast.
        /// </summary>
        Broadcast,
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown
    }
}
