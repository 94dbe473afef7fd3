namespace MineTro.Utils.IO
{
    /// <summary>
    /// Messages of the stream helpers.
    /// </summary>
    internal static class Localization
    {
        internal const string StreamNotReadable = "The input stream is not readable.";
        internal const string StreamNotWriteable = "The output stream is not writeable.";
        internal const string InvalidBufferSize = "The buffer size must be positive.";
    }
}
