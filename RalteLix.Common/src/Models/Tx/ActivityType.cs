/*
 * String constants that name the kinds of activity; because each uses nameof, its value is its own
 * name.
 */
namespace RalteLix.Common.Models.Tx
{
    public static class ActivityType
    {
        /// <summary>
        /// For example, Join holds "Join", and renaming a constant changes its value too.
        /// </summary>
        public const string Join = nameof(Join);

        public const string Visit = nameof(Visit);

        public const string StatusUpdate = nameof(StatusUpdate);

        public const string Match = nameof(Match);

        public const string Advert = nameof(Advert);

        public const string Feedback = nameof(Feedback);

        public const string Donate = nameof(Donate);
    }
}
