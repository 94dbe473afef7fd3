namespace MineTro.Data
{
    /// <summary>
    /// The part of the program a log entry comes from.
    /// </summary>
    public enum LogArea
    {
        Data
    }
}
