namespace RalteLix.Common.Models.Tx
{
    /// <summary>
    /// The kinds of competition, numbered from 1, so 0 names no member.
    /// </summary>
    public enum CompetitionType
    {
        League = 1,
        Cup = 2,
        Friendly = 3,
    }
}
