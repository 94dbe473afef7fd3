namespace MineTro.Utils.Logging {
    /// <summary>
    /// Represents message severity levels.
    /// </summary>
    public enum LogSeverity {

        /// <summary>
        /// Debug.
        /// </summary>
        O1_Debug = 1,

        /// <summary>
        /// General information.
        /// </summary>
        O2_Info = 2,

        /// <summary>
        /// Status.
        /// </summary>
        O3_Status = 3,

        /// <summary>
        /// Warning.
        /// </summary>
        O4_Warning = 4,

        /// <summary>
        /// Error.
        /// </summary>
        O5_Error = 5,

        /// <summary>
        /// Critical.
        /// </summary>
        O6_Critical = 6,

        /// <summary>
        /// Fatal.
        /// </summary>
        O7_Fatal = 7
    }
}
