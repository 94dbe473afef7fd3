namespace MineTro.Utils
{
    /// <summary>
    /// Calendar constants.
    /// </summary>
    public static class DateTimeExtensions
    {
        public const int DaysInAWeek = 7;
    }
}
