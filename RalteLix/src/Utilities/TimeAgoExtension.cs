/*
 * Turns a DateTime into a short English phrase by measuring its distance from the local clock and
 * taking the first band it falls in, from minutes up to years.
 */
using System;

namespace RalteLix.Utilities
{
    public static class TimeAgoExtension
    {
        /// <summary>
        /// Describes a local time relative to now, for example "5 minutes ago" or "Yesterday". A
        /// time in the future reads "Just now".
        /// </summary>
        public static string TimeAgo(this DateTime dateTime)
        {
            var span = DateTime.Now - dateTime;

            if (span.TotalMinutes < 1)
                return "Just now";
            if (span.TotalHours < 1)
                return Plural((int)span.TotalMinutes, "minute");
            if (span.TotalDays < 1)
                return Plural((int)span.TotalHours, "hour");
            if (span.TotalDays < 2)
                return "Yesterday";
            if (span.TotalDays < 7)
                return Plural((int)span.TotalDays, "day");
            // The cast truncates before the integer division, so 20.5 days gives 20 / 7 = 2 and
            // reads "2 weeks ago"; 7 to 13 days read "1 week ago".
            if (span.TotalDays < 30)
                return Plural((int)span.TotalDays / 7, "week");
            // Months count as 30 days, so 364 days give 12 months.
            if (span.TotalDays < 365)
                return Plural((int)span.TotalDays / 30, "month");

            return Plural((int)span.TotalDays / 365, "year");
        }

        private static string Plural(int count, string unit)
        {
            return count == 1 ? $"1 {unit} ago" : $"{count} {unit}s ago";
        }
    }
}
