// Stand-in for the app's REST backend: reference data and search (regions/*, competitions/*, clubs/*, grounds/*, search/*, app/*).
using System;
using System.Collections.Generic;
using System.Linq;
using RalteLix.Common.Models.Tx;

namespace RalteLix.Server
{
    internal partial class Api
    {
        private static bool Has(string text, string filter) =>
            !string.IsNullOrEmpty(text) && text.IndexOf(filter.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;

        private void MapReference()
        {
            // ---- regions ----
            Map("regions/page", r => PageNum(_regions.OrderBy(x => x.SortOrder), r.I("pageNum", 1), r.I("pageSize", 100)).Select(x => RegionOut(x)).ToList(), true);
            Map("regions/regionswithcompetitions", r => _regions.OrderBy(x => x.SortOrder).Select(x => RegionOut(x, true)).ToList(), true);
            Map("regions/region", r => RegionOut(RegionOrNull(r.I("id")) ?? throw new ApiError(404, "Unknown region"), true), true);
            Map("regions/add", r =>
            {
                var x = r.Json<Region>();
                var s = new SRegion { Id = _regions.Select(q => q.Id).DefaultIfEmpty().Max() + 1 };
                CopyRegion(x, s);
                _regions.Add(s);
                return s.Id;
            });
            Map("regions/update", r =>
            {
                var x = r.Json<Region>();
                var s = RegionOrNull(x.Id) ?? throw new ApiError(404, "Unknown region");
                CopyRegion(x, s);
                return s.Id;
            });

            // ---- competitions ----
            Map("competitions/page", r => PageNum(_competitions.OrderBy(x => x.RegionId).ThenBy(x => x.SortOrder), r.I("pageNum", 1), r.I("pageSize", 100)).Select(x => CompetitionOut(x)).ToList());
            Map("competitions/competitionsbyregion", r => _competitions.Where(x => x.RegionId == r.I("regionId")).OrderBy(x => x.SortOrder).Select(x => CompetitionOut(x)).ToList());
            Map("competitions/competition", r => CompetitionOut(CompetitionOrNull(r.I("id")) ?? throw new ApiError(404, "Unknown competition")));
            Map("competitions/withgrounds", r => CompetitionOut(CompetitionOrNull(r.I("id")) ?? throw new ApiError(404, "Unknown competition"), true));
            Map("competitions/add", r =>
            {
                var x = r.Json<Competition>();
                var s = new SCompetition { Id = _competitions.Select(q => q.Id).DefaultIfEmpty().Max() + 1 };
                CopyCompetition(x, s);
                _competitions.Add(s);
                return s.Id;
            });
            Map("competitions/update", r =>
            {
                var x = r.Json<Competition>();
                var s = CompetitionOrNull(x.Id) ?? throw new ApiError(404, "Unknown competition");
                CopyCompetition(x, s);
                return s.Id;
            });

            // ---- clubs ----
            Map("clubs/page", r => PageNum(_clubs.OrderBy(x => x.Name), r.I("pageNum", 1), r.I("pageSize", 100)).Select(x => ClubOut(x)).ToList());
            Map("clubs/allbyregion", r => _regions.OrderBy(x => x.SortOrder).Select(x => RegionOut(x, true, true)).ToList());
            Map("clubs/clubsbycompetition", r => _clubs.Where(x => x.CompetitionId == r.I("competitionId")).OrderBy(x => x.Name).Select(x => ClubOut(x)).ToList());
            Map("clubs/search", r =>
            {
                var f = r.S("searchFilter") ?? "";
                return Page(_clubs.Where(c => f.Trim() == "" || Has(c.Name, f)).OrderBy(c => c.Name), r.I("skip"), r.I("take", 10)).Select(c => ClubOut(c)).ToList();
            });
            Map("clubs/clubsnearby", r =>
            {
                double lat = r.D("latitude"), lon = r.D("longitude");
                return Page(_clubs.Select(c => (c, g: GroundOrNull(c.GroundId))).Where(x => x.g != null)
                        .OrderBy(x => Haversine(lat, lon, x.g.Latitude, x.g.Longitude)), r.I("skip"), r.I("take", 20))
                    .Select(x => ClubOut(x.c)).ToList();
            });
            Map("clubs/club", r => ClubOut(ClubById(r.I("id"))));
            Map("clubs/add", r =>
            {
                var x = r.Json<Club>();
                var s = new SClub { Id = _clubs.Select(q => q.Id).DefaultIfEmpty().Max() + 1 };
                CopyClub(x, s);
                _clubs.Add(s);
                return s.Id;
            });
            Map("clubs/update", r =>
            {
                var x = r.Json<Club>();
                var s = ClubById(x.Id);
                CopyClub(x, s);
                return s.Id;
            });

            // ---- grounds ----
            Map("grounds/page", r => PageNum(_grounds.OrderBy(x => x.Name), r.I("pageNum", 1), r.I("pageSize", 100)).Select(g => GroundFull(g, r.Me)).ToList());
            Map("grounds/ground", r =>
            {
                var g = GroundFull(GroundById(r.I("groundId")), r.I("userId"));
                var comp = CompetitionOrNull(r.I("competitionId"));
                if (comp != null) g.PrimaryCompetition = CompetitionOut(comp);
                return g;
            });
            Map("grounds/groundwithclub", r => GroundFull(GroundById(r.I("groundId")), r.Me, ClubById(r.I("clubId")).Id));
            Map("grounds/groundbyclubid", r =>
            {
                var club = ClubById(r.I("clubId"));
                return GroundFull(GroundById(club.GroundId), r.Me, club.Id);
            });
            Map("grounds/searchbasic", r =>
            {
                var f = r.S("filter") ?? "";
                return _grounds.Where(g => f.Trim() == "" || Has(g.Name, f) || Has(g.Location, f) || _clubs.Any(c => (c.GroundId == g.Id || c.PreviousGroundIds.Contains(g.Id)) && Has(c.Name, f)))
                    .OrderBy(g => g.Name).Take(r.I("max", 10) <= 0 ? int.MaxValue : r.I("max", 10)).Select(GroundBasicOut).ToList();
            });
            Map("grounds/allbasic", r => _grounds.OrderBy(g => g.Name).Select(GroundBasicOut).ToList());
            Map("grounds/add", r =>
            {
                var x = r.Json<Ground>();
                var s = new SGround { Id = _grounds.Select(q => q.Id).DefaultIfEmpty().Max() + 1 };
                CopyGround(x, s);
                _grounds.Add(s);
                return s.Id;
            });
            Map("grounds/update", r =>
            {
                var x = r.Json<Ground>();
                var s = GroundById(x.Id);
                CopyGround(x, s);
                return s.Id;
            });

            // ---- search ----
            Map("search/search", r =>
            {
                var all = Search(r.Json<SearchQuery>(), r.Me);
                return new ItemsSummary<Ground> { Items = all.Take(r.I("maxResults", 30)).Select(g => GroundFull(g, r.Me)).ToList(), ItemsTotal = all.Count, Filters = Facets(all) };
            });
            Map("search/searchpaged", r =>
            {
                var all = Search(r.Json<SearchQuery>(), r.Me);
                return new ItemsSummary<Ground> { Items = Page(all, r.I("skip"), r.I("take", 30)).Select(g => GroundFull(g, r.Me)).ToList(), ItemsTotal = all.Count, Filters = Facets(all) };
            });

            // ---- app ----
            Map("app/alluserregions", r => _userRegions.Select(u => new UserRegion { Name = u.Name, Code = u.Code, PhonePrefix = u.PhonePrefix, FlagUri = Abs(u.FlagUri) }).ToList(), true);
            Map("app/GetCurrentVersion", r => _currentVersion, true);
        }

        private string CompetitionName(SGround g) => CompetitionOrNull(HomeClub(g.Id)?.CompetitionId ?? 0)?.Name;

        private string RegionName(SGround g) => RegionOrNull(CompetitionOrNull(HomeClub(g.Id)?.CompetitionId ?? 0)?.RegionId ?? 0)?.Name;

        /// <summary>Grounds whose name, town, address, clubs, competition or region hold every word of the phrase, then the filters.</summary>
        private List<SGround> Search(SearchQuery q, int userId)
        {
            var words = (q?.Phrase ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<SGround> hits = _grounds.Where(g =>
            {
                var text = string.Join(" ", new[] { g.Name, g.Location, g.Address, CompetitionName(g), RegionName(g) }
                    .Concat(_clubs.Where(c => c.GroundId == g.Id || c.PreviousGroundIds.Contains(g.Id)).Select(c => c.Name)));
                return words.All(w => Has(text, w));
            });
            foreach (var f in q?.Filters ?? new List<SearchFilter>())
            {
                if (string.IsNullOrEmpty(f?.Value)) continue;
                switch ((f.Name ?? "").ToLowerInvariant())
                {
                    case "competition": hits = hits.Where(g => string.Equals(CompetitionName(g), f.Value, StringComparison.OrdinalIgnoreCase)); break;
                    case "region": hits = hits.Where(g => string.Equals(RegionName(g), f.Value, StringComparison.OrdinalIgnoreCase)); break;
                    case "status": hits = hits.Where(g => (g.IsActive ? "Active" : "Closed").Equals(f.Value, StringComparison.OrdinalIgnoreCase)); break;
                }
            }
            return hits.OrderBy(g => g.Name).ToList();
        }

        private List<Filter> Facets(List<SGround> grounds)
        {
            Filter Facet(string field, Func<SGround, string> key) => new Filter
            {
                Field = field,
                Items = grounds.GroupBy(g => key(g) ?? "").Where(x => x.Key != "").OrderByDescending(x => x.Count())
                    .Select(x => new FilterItem { Value = x.Key, Count = x.Count() }).ToList(),
            };
            return new List<Filter> { Facet("Competition", CompetitionName), Facet("Region", RegionName), Facet("Status", g => g.IsActive ? "Active" : "Closed") };
        }

        private static void CopyRegion(Region x, SRegion s)
        {
            s.Name = x.Name; s.SortOrder = x.SortOrder; s.RegionType = x.RegionType; s.IconUri = x.IconUri;
        }

        private static void CopyCompetition(Competition x, SCompetition s)
        {
            s.Name = x.Name; s.SortOrder = x.SortOrder; s.IconUri = x.IconUri; s.RegionId = x.Region?.Id ?? s.RegionId;
        }

        private static void CopyClub(Club x, SClub s)
        {
            s.Name = x.Name; s.Country = x.Country; s.BadgeUri = x.BadgeUri; s.OrigBadgeUri = x.OrigBadgeUri;
            s.CompetitionId = x.League?.Id ?? s.CompetitionId;
            s.GroundId = x.CurrentGround?.Id ?? s.GroundId;
            s.PreviousGroundIds = x.PreviousGrounds?.Select(g => g.Id).ToList() ?? s.PreviousGroundIds ?? new List<int>();
        }

        private static void CopyGround(Ground x, SGround s)
        {
            s.Name = x.Name; s.Capacity = x.Capacity; s.YearOpened = x.YearOpened; s.YearClosed = x.YearClosed;
            s.PitchDimensions = x.PitchDimensions; s.Address = x.Address; s.TelephoneTickets = x.TelephoneTickets;
            s.Location = x.Location; s.Latitude = x.Latitude; s.Longitude = x.Longitude; s.IsActive = x.IsActive; s.PhotoUri = x.PhotoUri;
        }
    }
}
