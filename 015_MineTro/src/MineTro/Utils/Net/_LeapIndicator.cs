namespace MineTro.Utils.Net {
    /// <summary>
    /// Represents a type of a leap second.
    /// </summary>
    public enum _LeapIndicator {
        /// <summary>
        /// No warning.
        /// </summary>
        NoWarning,

        /// <summary>
        /// A leap second will be added after this minute (last minute has 61 seconds).
        /// </summary>
        LastMinute61,

        /// <summary>
        /// A leap second will be deleted at the end of this minute (last minute hasonly 59 seconds).
        /// </summary>
        LastMinute59,

        /// <summary>
        /// Clock is not synchronized.
        /// </summary>
        Alarm
    }
}
