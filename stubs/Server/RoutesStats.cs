// Stand-in for the app's REST backend: statistics, seasons, achievements and the data export (statistics/*, achievements/*, export/*).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalteLix.Common.Models.Tx;

namespace RalteLix.Server
{
    internal partial class Api
    {
        private void MapStats()
        {
            Map("statistics/usersummary", r =>
            {
                var ms = MatchesOf(UserById(r.I("userId")).Id).ToList();
                var seen = ClubsSeen(ms);
                return new UserSummaryStatistics
                {
                    MostWatched = ClubOut(ClubOrNull(seen.FirstOrDefault().Club)),
                    TotalGoalsSeen = ms.Sum(m => m.HomeGoals + m.AwayGoals),
                    TotalMatches = ms.Count,
                    TotalClubs = seen.Count,
                    MatchesByYear = ms.GroupBy(m => m.Date.Year).OrderBy(g => g.Key).Select(g => new DataPoint { Label = g.Key.ToString(), Value = g.Count() }).ToList(),
                };
            });

            Map("statistics/summary", r => new SummaryStatistics
            {
                TotalGrounds = _grounds.Count,
                TotalClubs = _clubs.Count,
                TotalUsers = _users.Count,
                TotalPremiumUsers = _users.Count(u => u.PremiumExpiresOnUtc > DateTime.UtcNow),
                TotalComments = _comments.Count,
                TotalMatches = _matches.Count,
                TotalVisitsLogs = _visits.Count,
                TotalClubsJoined = _users.Count(u => u.ClubId != 0),
                TotalReviews = _reviews.Count,
                TotalFavourites = _bookmarks.Count,
                TopSupportedClubs = _users.Where(u => u.ClubId != 0).GroupBy(u => u.ClubId).OrderByDescending(g => g.Count()).Take(5)
                    .Select(g => new ClubUsers { ClubId = g.Key, Club = ClubOut(ClubOrNull(g.Key), false), TotalUsers = g.Count() }).ToList(),
                TopReviewedGrounds = _reviews.GroupBy(x => x.GroundId).OrderByDescending(g => g.Count()).Take(5)
                    .Select(g => new GroundStat { GroundId = g.Key, Ground = GroundShallow(GroundOrNull(g.Key)), Total = g.Count() }).ToList(),
            });

            // A season runs from 1 August of StartYear to 31 July of the next year.
            Map("statistics/seasonsummary", r =>
            {
                var u = UserById(r.I("targetUserId") != 0 ? r.I("targetUserId") : r.I("sourceUserId"));
                int start = r.I("startYear"), end = r.I("endYear") != 0 ? r.I("endYear") : start + 1;
                var ms = MatchesOf(u.Id).Where(m => InSeason(m.Date, start)).ToList();
                var reviews = _reviews.Where(x => x.CreatedById == u.Id && !x.Archived && InSeason(x.CreatedUtc, start)).ToList();
                var seen = ClubsSeen(ms);
                var stats = new SeasonStats
                {
                    Season = new Season { StartYear = start, EndYear = end },
                    TotalMatches = ms.Count,
                    TotalLeagueMatches = ms.Count(m => m.CompetitionType == CompetitionType.League),
                    TotalCupMatches = ms.Count(m => m.CompetitionType == CompetitionType.Cup),
                    TotalFriendlyMatches = ms.Count(m => m.CompetitionType == CompetitionType.Friendly),
                    MatchesPerMonth = Enumerable.Range(0, 12).Select(i => SeasonStart(start).AddMonths(i))
                        .Select(d => new DataPoint { Label = d.ToString("MMM", CultureInfo.InvariantCulture), Value = ms.Count(m => m.Date.Year == d.Year && m.Date.Month == d.Month) }).ToList(),
                    Club = ClubOut(ClubOrNull(u.ClubId)),
                    TotalGoalsSeen = ms.Sum(m => m.HomeGoals + m.AwayGoals),
                    TotalDistanceTravelled = ms.Sum(m => TripMetres(u, m.GroundId)),
                    TotalReviews = reviews.Count,
                    AverageReview = reviews.Count == 0 ? 0 : Math.Round(reviews.Average(x => x.Rating), 2),
                    TopViewedClubs = new ItemsSummary<Viewed<Club>>
                    {
                        Items = seen.Take(5).Select(s => new Viewed<Club> { Item = ClubOut(ClubOrNull(s.Club)), Count = s.Count }).ToList(),
                        ItemsTotal = seen.Count,
                        Filters = new List<Filter>(),
                    },
                    MappedVisits = ms.Select(m => m.GroundId).Distinct().Select(GroundOrNull).Where(g => g != null).Select(MapPointOut).ToList(),
                    Photos = _photos.Where(p => p.MatchId != null && ms.Any(m => m.Id == p.MatchId)).Select(PhotoOut).ToList(),
                };
                foreach (var m in ms.Where(m => u.ClubId != 0 && (m.ClubHomeId == u.ClubId || m.ClubVisitingId == u.ClubId)))
                {
                    bool home = m.ClubHomeId == u.ClubId;
                    int scored = home ? m.HomeGoals : m.AwayGoals, conceded = home ? m.AwayGoals : m.HomeGoals;
                    stats.ClubGoalsScored += scored;
                    stats.ClubGoalsConceded += conceded;
                    if (scored > conceded) stats.ClubWins++;
                    else if (scored < conceded) stats.ClubLosses++;
                    else stats.ClubDraws++;
                }
                return stats;
            });

            Map("statistics/availableseasons", r =>
                MatchesOf(r.I("userId")).Select(m => SeasonOf(m.Date)).Distinct().OrderByDescending(y => y)
                    .Select(y => new Season { StartYear = y, EndYear = y + 1 }).ToList());

            // ---- achievements: seeded ground sets, progress from the user's visits and matches ----
            Map("achievements/userachievementssummary", r => _achievements.Select(a => AchievementOut<AchievementSummary>(a, r.I("userId"))).ToList());
            Map("achievements/userachievementsdetail", r =>
            {
                var a = _achievements.FirstOrDefault(x => x.Id == r.G("achievementId")) ?? throw new ApiError(404, "Unknown achievement");
                var userId = r.I("userId");
                var d = AchievementOut<AchievementDetail>(a, userId);
                d.Grounds = a.GroundIds.Select(GroundOrNull).Where(g => g != null).Select(g => GroundFull(g, r.Me)).ToList();
                d.Visits = _visits.Where(v => v.UserId == userId && a.GroundIds.Contains(v.GroundId) && v.Date >= a.FromUtc && v.Date < a.UntilUtc).Select(VisitCompactOut).ToList();
                return d;
            });

            // ---- export ----
            Map("export/complete", r =>
            {
                var u = Own(r, r.I("userId"));
                return new UserDataExport
                {
                    UserId = u.Id,
                    Exported = DateTime.UtcNow,
                    Matches = MatchesOf(u.Id).Select(m => new MatchExport
                    {
                        HomeGoals = m.HomeGoals, AwayGoals = m.AwayGoals, HomeTeam = ClubOrNull(m.ClubHomeId)?.Name, AwayTeam = ClubOrNull(m.ClubVisitingId)?.Name,
                        MatchDate = m.Date, GroundName = GroundOrNull(m.GroundId)?.Name, Description = m.Notes, MatchType = m.CompetitionType.ToString(),
                    }).ToList(),
                    Visits = _visits.Where(v => v.UserId == u.Id).OrderByDescending(v => v.Date)
                        .Select(v => new VisitExport { GroundName = GroundOrNull(v.GroundId)?.Name, VisitType = v.VisitType == 2 ? "Tour" : "Match" }).ToList(),
                    Reviews = _reviews.Where(x => x.CreatedById == u.Id).OrderByDescending(x => x.CreatedUtc)
                        .Select(x => new ReviewExport { GroundName = GroundOrNull(x.GroundId)?.Name, Title = x.Title, Review = x.Content, Rating = x.Rating.ToString(CultureInfo.InvariantCulture) }).ToList(),
                };
            });
        }

        /// <summary>Clubs seen in the matches (home or away), most seen first.</summary>
        private static List<(int Club, int Count)> ClubsSeen(IEnumerable<SMatch> ms) =>
            ms.SelectMany(m => new[] { m.ClubHomeId, m.ClubVisitingId }).GroupBy(c => c).OrderByDescending(g => g.Count()).ThenBy(g => g.Key)
                .Select(g => (g.Key, g.Count())).ToList();

        /// <summary>Required = grounds in the criteria; Achieved = those the user visited (or saw a match at) within its window.</summary>
        private T AchievementOut<T>(SAchievement a, int userId) where T : AchievementBase, new()
        {
            bool InWindow(DateTime d) => d >= a.FromUtc && d < a.UntilUtc;
            var done = a.GroundIds.Count(g => _visits.Any(v => v.UserId == userId && v.GroundId == g && InWindow(v.Date))
                                              || _matches.Any(m => m.UserId == userId && m.GroundId == g && InWindow(m.Date)));
            return new T
            {
                Id = a.Id, Name = a.Name, BadgeUri = Abs(a.BadgeUri), Region = a.Region, GlobalOverride = a.GlobalOverride,
                Required = a.GroundIds.Count, Achieved = done,
            };
        }
    }
}
