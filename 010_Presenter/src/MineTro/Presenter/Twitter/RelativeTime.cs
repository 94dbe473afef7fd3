using System;

namespace MineTro.Presenter.Twitter
{
    /// <summary>
    /// How long ago a moment was, in the largest whole unit.
    /// </summary>
    public static class RelativeTime
    {
        public static string GetRelativeTime(DateTime time)
        {
            var span = (time.Kind == DateTimeKind.Utc ? DateTime.UtcNow : DateTime.Now) - time;
            if (span.TotalMinutes < 1)
                return "just now";
            if (span.TotalHours < 1)
                return Ago((int)span.TotalMinutes, "minute");
            if (span.TotalDays < 1)
                return Ago((int)span.TotalHours, "hour");
            return Ago((int)span.TotalDays, "day");
        }

        private static string Ago(int count, string unit)
        {
            return count + " " + unit + (count == 1 ? "" : "s") + " ago";
        }
    }
}
