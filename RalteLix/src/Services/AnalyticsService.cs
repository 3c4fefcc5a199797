/*
 * Fetches a user's match statistics from the backend and shapes some of them on the device. Each
 * public method gets its client through the Api factory inherited from ServiceBase. Seasons,
 * season summaries and achievements come back ready-made from the server. The match summary
 * instead downloads raw visit instances and aggregates them locally in CalculateStats. Calls that
 * pass Authentication.CurrentUser.Id alongside the target user need a signed-in user first.
 */
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Services;
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TinyMessenger;

namespace RalteLix.Services
{
    public class AnalyticsService : ServiceBase, IAnalyticsService
    {   
        public AnalyticsService(INavigationService navigation,
                                Microsoft.Extensions.Caching.Memory.IMemoryCache cache,
                                ICacheService offlineCache,
                                IErrorService error, 
                                INetworkService network,
                                IAuthenticationService authentication,
                                IApiClientFactory apiClientFactory,
                                ITinyMessengerHub messaging) : base(navigation, cache, offlineCache, error, network, authentication, apiClientFactory, messaging)
        {
        }       

        public async Task<IEnumerable<Season>> AvailableSeasons(int userId)
        {
            return await Api.GetApiClient().AvailableSeasons(userId);
        }

        public async Task<UserSummaryStatistics> MatchesSummary(int userId)
        {
            // The signed-in user's id goes as the first argument and userId as the user whose
            // visits are wanted; a null CurrentUser makes this line throw.
            var visits = await Api.GetApiClient().VisitInstances(Authentication.CurrentUser.Id, userId);

            return CalculateStats(visits);
        }

        public async Task<SeasonStats> SeasonSummary(int targetUserId, int startYear, int endYear)
        {
            return await Api.GetApiClient().SeasonSummary(Authentication.CurrentUser.Id, targetUserId, startYear, endYear);            
        }

        /// <summary>
        /// The 92 is every league ground together: the server's league achievements summed, leaving
        /// out the global ones (lost grounds, season challenges). For example, leagues of 4 and 3
        /// grounds with 2 and 1 visited give 3 of 7.
        /// </summary>
        public async Task<AchievementSummary> The92(int userId)
        {
            // ToList runs the filter once, so the two Sum calls below read the same list without
            // filtering again.
            var leagues = (await Api.GetApiClient().UserAchievementsSummary(userId)).Where(a => !a.GlobalOverride).ToList();

            return new AchievementSummary
            {
                Name = "The 92",
                Required = leagues.Sum(a => a.Required),
                Achieved = leagues.Sum(a => a.Achieved)
            };
        }

        private UserSummaryStatistics CalculateStats(List<VisitInstance> matches)
        {
            var stats = new UserSummaryStatistics();
            // A null list becomes empty, so the code below runs without null checks: the totals
            // keep their defaults and MatchesByYear still gets ten points of zero.
            matches = matches ?? new List<VisitInstance>();

            if (matches.Count > 0)
            {
                var allClubs = matches.Select(m => m.ClubVisitingId).Union(matches.Select(m => m.ClubHomeId));

                var mostSeenClub = allClubs.GroupBy(i => i).OrderByDescending(grp => grp.Count()).Select(grp => grp.Key).First();

                // Counts distinct ids over both home and visiting sides; for example, A v B and B
                // v C give 3.
                stats.TotalClubs = allClubs.Distinct().Count();
                // Adds both sides' goals in every match; for example, 2–1 and 0–0 give 3.
                stats.TotalGoalsSeen = matches.Select(m => m.AwayTeamGoals + m.HomeTeamGoals).Sum();
                stats.TotalMatches = matches.Count();
            }

            // A lookup returns an empty sequence for a year with no matches, so the Count below
            // gives 0 without a key check.
            var byYearLookup = matches.ToLookup(dp => dp.Date.Year);

            var byGround = matches.GroupBy(m => m.GroundId).Select(m => m.OrderBy(ma => ma.Date).First());

            // Builds points for the current year and the nine before it, each labelled with its
            // year and holding that year's match count. The points are sorted by count, not by
            // year. With 2 matches this year, 5 last year and none otherwise, the eight zero
            // points come first, then this year, then last year.
            stats.MatchesByYear = Enumerable.Range(0, 10).Select(m => new DataPoint { Label = $"{DateTime.Now.Year - m}", Value = byYearLookup[DateTime.Now.Year - m].Count() }).OrderBy(y => y.Value).ToList();

            return stats;         
        }
    }
}
