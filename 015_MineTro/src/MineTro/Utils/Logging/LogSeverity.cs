namespace MineTro.Utils.Logging {
    /// <summary>
    /// Represents message severity levels.
    /// </summary>
    public enum LogSeverity {

        /// <summary>
        /// Debug.
        /// </summary>
        Debug = 1,

        /// <summary>
        /// General information.
        /// </summary>
        Info = 2,

        /// <summary>
        /// Status.
        /// </summary>
        Status = 3,

        /// <summary>
        /// Warning.
        /// </summary>
        Warning = 4,

        /// <summary>
        /// Error.
        /// </summary>
        Error = 5,

        /// <summary>
        /// Critical.
        /// </summary>
        Critical = 6,

        /// <summary>
        /// Fatal.
        /// </summary>
        Fatal = 7
    }
}
