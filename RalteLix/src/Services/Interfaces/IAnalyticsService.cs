/*
 * Declares statistics reads for a user: the seasons available, a match summary, one season's
 * figures between a start year and an end year, and The92.
 */
using RalteLix.Common.Models.Tx;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalteLix.Services.Interfaces
{
    public interface IAnalyticsService
    {
        Task<IEnumerable<Season>> AvailableSeasons(int userId);

        Task<UserSummaryStatistics> MatchesSummary(int userId);

        Task<SeasonStats> SeasonSummary(int targetUserId, int startYear, int endYear);

        Task<AchievementSummary> The92(int userId);
    }
}
