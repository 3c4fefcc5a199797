// Stand-in for the app's REST backend: the in-memory state, the seed loader and the builders that turn state into the Common models.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using RalteLix.Common.Models.Tx;

namespace RalteLix.Server
{
    // ---- seed (reference data) ----

    internal sealed class Seed
    {
        public int CurrentVersion;
        public List<SRegion> Regions = new List<SRegion>();
        public List<SCompetition> Competitions = new List<SCompetition>();
        public List<SGround> Grounds = new List<SGround>();
        public List<SClub> Clubs = new List<SClub>();
        public List<SAchievement> Achievements = new List<SAchievement>();
        public List<UserRegion> UserRegions = new List<UserRegion>();

        public static Seed Load(string file)
        {
            string text;
            var beside = Path.Combine(AppContext.BaseDirectory, "seed.json");
            if (!string.IsNullOrEmpty(file))
            {
                text = File.ReadAllText(file);
            }
            else if (File.Exists(beside))
            {
                text = File.ReadAllText(beside);
            }
            else
            {
                using var s = typeof(Seed).Assembly.GetManifestResourceStream("RalteLix.Server.seed.json");
                using var r = new StreamReader(s);
                text = r.ReadToEnd();
            }
            return JsonConvert.DeserializeObject<Seed>(text, new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc });
        }
    }

    internal sealed class SRegion { public int Id; public string Name; public int SortOrder; public RegionType RegionType; public string IconUri; }

    internal sealed class SCompetition { public int Id; public string Name; public int RegionId; public int SortOrder; public string IconUri; }

    internal sealed class SGround
    {
        public int Id; public string Name; public int Capacity; public int YearOpened; public int YearClosed;
        public string PitchDimensions; public string Address; public string TelephoneTickets; public string Location;
        public double Latitude; public double Longitude; public bool IsActive; public string PhotoUri;
    }

    internal sealed class SClub
    {
        public int Id; public string Name; public string Country; public string BadgeUri; public string OrigBadgeUri;
        public int CompetitionId; public int GroundId; public List<int> PreviousGroundIds = new List<int>();
    }

    internal sealed class SAchievement
    {
        public Guid Id; public string Name; public string BadgeUri; public string Region; public bool GlobalOverride;
        public DateTime FromUtc; public DateTime UntilUtc; public List<int> GroundIds = new List<int>();
    }

    // ---- user state ----

    internal sealed class SUser
    {
        public int Id; public string FullName; public string TelephoneNumber; public string EmailAddress; public bool? EmailVerified;
        public string AvatarId; public string RegionCode; public DateTime? PremiumExpiresOnUtc;
        public HomeLocationTypeEnum HomeLocationType = HomeLocationTypeEnum.NotSet; public MapPoint HomeLocation;
        public DistanceTypeEnum DistanceType; public int ClubId; public DateTime JoinedUtc;
        public string AppPlatform; public string AppVersion;
    }

    internal sealed class SVisit { public Guid Id; public int UserId; public int GroundId; public int VisitType; public DateTime Date; public string ActivityId; }

    internal sealed class SMatch
    {
        public Guid Id; public int UserId; public int GroundId; public int ClubHomeId; public int ClubVisitingId;
        public int HomeGoals; public int AwayGoals; public DateTime Date; public string Notes; public string ImageUri;
        public string ActivityId; public Guid VisitId; public CompetitionType CompetitionType;
    }

    internal sealed class SPhoto
    {
        public Guid Id; public string Uri; public bool IsLandscape; public int CreatedById; public int GroundId;
        public DateTime CreatedUtc; public DateTime? DateTaken; public string Title; public Guid? MatchId; public Guid? ReviewId;
    }

    internal sealed class SReview
    {
        public Guid Id; public string Title; public string Content; public DateTime CreatedUtc; public int CreatedById;
        public int GroundId; public double Rating; public bool Archived;
    }

    internal sealed class SBookmark { public Guid Id; public int UserId; public int GroundId; public DateTime CreatedUtc; }

    /// <summary>A feed entry: Verb is one of ActivityType; TargetId is the visit, match, status update or join.</summary>
    internal sealed class SActivity { public string Id; public string Verb; public int UserId; public DateTime Date; public Guid TargetId; public int ClubId; }

    internal sealed class SStatus { public Guid Id; public int UserId; public string Content; public DateTime Date; public string ActivityId; }

    internal sealed class SLike { public Guid ThingId; public string ActivityType; public int UserId; public DateTime Date; }

    internal sealed class SComment { public int Id; public Guid ThingId; public string ActivityId; public int UserId; public string Content; public DateTime Date; }

    internal sealed class SNotification
    {
        public int Id; public int OwnerId; public string ActivityId; public int ActorId; public string ActivityType;
        public Guid TargetId; public string Content; public bool Seen; public bool Read; public string Verb; public DateTime Date;
    }

    internal sealed class Media { public byte[] Bytes; public string ContentType; }

    internal partial class Api
    {
        private int _currentVersion;
        private readonly List<SRegion> _regions = new List<SRegion>();
        private readonly List<SCompetition> _competitions = new List<SCompetition>();
        private readonly List<SGround> _grounds = new List<SGround>();
        private readonly List<SClub> _clubs = new List<SClub>();
        private readonly List<SAchievement> _achievements = new List<SAchievement>();
        private readonly List<UserRegion> _userRegions = new List<UserRegion>();

        private readonly List<SUser> _users = new List<SUser>();
        private readonly Dictionary<string, int> _tokens = new Dictionary<string, int>();
        private readonly List<SVisit> _visits = new List<SVisit>();
        private readonly List<SMatch> _matches = new List<SMatch>();
        private readonly List<SPhoto> _photos = new List<SPhoto>();
        private readonly List<SReview> _reviews = new List<SReview>();
        private readonly List<SBookmark> _bookmarks = new List<SBookmark>();
        private readonly List<SActivity> _activities = new List<SActivity>();
        private readonly List<SStatus> _statuses = new List<SStatus>();
        private readonly List<SLike> _likes = new List<SLike>();
        private readonly List<SComment> _comments = new List<SComment>();
        private readonly List<SNotification> _notifications = new List<SNotification>();
        private readonly HashSet<(int Source, int Target)> _follows = new HashSet<(int, int)>();
        private readonly List<PurchaseReceipt> _receipts = new List<PurchaseReceipt>();
        private readonly List<string> _deleteFeedback = new List<string>();
        private readonly Dictionary<string, Media> _media = new Dictionary<string, Media>(StringComparer.OrdinalIgnoreCase);
        private int _nextUserId = 1, _nextCommentId = 1, _nextNotificationId = 1;

        private void LoadSeed(Seed seed)
        {
            _currentVersion = seed.CurrentVersion;
            _regions.AddRange(seed.Regions ?? new List<SRegion>());
            _competitions.AddRange(seed.Competitions ?? new List<SCompetition>());
            _grounds.AddRange(seed.Grounds ?? new List<SGround>());
            _clubs.AddRange(seed.Clubs ?? new List<SClub>());
            _achievements.AddRange(seed.Achievements ?? new List<SAchievement>());
            _userRegions.AddRange(seed.UserRegions ?? new List<UserRegion>());
            foreach (var c in _clubs) c.PreviousGroundIds ??= new List<int>();
            foreach (var a in _achievements) a.GroundIds ??= new List<int>();
        }

        // ---- lookups ----

        private SUser UserOrNull(int id) => _users.FirstOrDefault(u => u.Id == id);

        private SUser UserById(int id) => UserOrNull(id) ?? throw new ApiError(404, $"Unknown user {id}");

        private SGround GroundOrNull(int id) => _grounds.FirstOrDefault(g => g.Id == id);

        private SGround GroundById(int id) => GroundOrNull(id) ?? throw new ApiError(404, $"Unknown ground {id}");

        private SClub ClubOrNull(int id) => _clubs.FirstOrDefault(c => c.Id == id);

        private SClub ClubById(int id) => ClubOrNull(id) ?? throw new ApiError(404, $"Unknown club {id}");

        private SCompetition CompetitionOrNull(int id) => _competitions.FirstOrDefault(c => c.Id == id);

        private SRegion RegionOrNull(int id) => _regions.FirstOrDefault(r => r.Id == id);

        /// <summary>The club whose current ground it is, else a club that used to play there.</summary>
        private SClub HomeClub(int groundId) =>
            _clubs.FirstOrDefault(c => c.GroundId == groundId) ?? _clubs.FirstOrDefault(c => c.PreviousGroundIds.Contains(groundId));

        private int UserIdForToken(string token) =>
            !string.IsNullOrEmpty(token) && _tokens.TryGetValue(token, out var id) ? id : 0;

        /// <summary>Makes a stored relative path absolute under this server's /media/.</summary>
        private string Abs(string uri)
        {
            if (string.IsNullOrEmpty(uri)) return uri;
            return uri.Contains("://") ? uri : RootUrl + "media/" + uri.TrimStart('/');
        }

        private static IEnumerable<T> Page<T>(IEnumerable<T> items, int skip, int take) => items.Skip(Math.Max(0, skip)).Take(take <= 0 ? int.MaxValue : take);

        private static IEnumerable<T> PageNum<T>(IEnumerable<T> items, int pageNum, int pageSize) =>
            pageSize <= 0 ? items : items.Skip((Math.Max(1, pageNum) - 1) * pageSize).Take(pageSize);

        // ---- geography and seasons ----

        private static double Haversine(double lat1, double lon1, double lat2, double lon2)
        {
            const double r = 6371000;
            double Rad(double d) => d * Math.PI / 180;
            var dLat = Rad(lat2 - lat1);
            var dLon = Rad(lon2 - lon1);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * r * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        /// <summary>The user's home point: custom coordinates, or the supported club's ground; null if unset.</summary>
        private (double Lat, double Long)? HomePoint(SUser u)
        {
            if (u.HomeLocationType == HomeLocationTypeEnum.Custom && u.HomeLocation != null)
                return (u.HomeLocation.Lat, u.HomeLocation.Long);
            if (u.HomeLocationType == HomeLocationTypeEnum.SupportedClub)
            {
                var g = GroundOrNull(ClubOrNull(u.ClubId)?.GroundId ?? 0);
                if (g != null) return (g.Latitude, g.Longitude);
            }
            return null;
        }

        /// <summary>Round trip in metres from the user's home to the ground; 0 when no home is set.</summary>
        private double TripMetres(SUser u, int groundId)
        {
            var home = HomePoint(u);
            var g = GroundOrNull(groundId);
            if (home == null || g == null) return 0;
            return 2 * Haversine(home.Value.Lat, home.Value.Long, g.Latitude, g.Longitude);
        }

        private static DateTime SeasonStart(int startYear) => new DateTime(startYear, 8, 1);

        private static bool InSeason(DateTime d, int startYear) => d >= SeasonStart(startYear) && d < SeasonStart(startYear + 1);

        private static int SeasonOf(DateTime d) => d.Month >= 8 ? d.Year : d.Year - 1;

        // ---- builders: state -> Common models ----

        private Region RegionOut(SRegion r, bool competitions = false, bool clubs = false) => r == null ? null : new Region
        {
            Id = r.Id,
            Name = r.Name,
            SortOrder = r.SortOrder,
            RegionType = r.RegionType,
            IconUri = Abs(r.IconUri),
            Competitions = competitions
                ? _competitions.Where(c => c.RegionId == r.Id).OrderBy(c => c.SortOrder).Select(c => CompetitionOut(c, clubs, false)).ToList()
                : null,
        };

        private Competition CompetitionOut(SCompetition c, bool clubs = false, bool region = true) => c == null ? null : new Competition
        {
            Id = c.Id,
            Name = c.Name,
            SortOrder = c.SortOrder,
            IconUri = Abs(c.IconUri),
            Region = region ? RegionOut(RegionOrNull(c.RegionId)) : null,
            Clubs = clubs ? _clubs.Where(x => x.CompetitionId == c.Id).OrderBy(x => x.Name).Select(x => ClubOut(x)).ToList() : null,
        };

        /// <summary>A club with its current and previous grounds (shallow) and its league.</summary>
        private Club ClubOut(SClub c, bool grounds = true) => c == null ? null : new Club
        {
            Id = c.Id,
            Name = c.Name,
            Country = c.Country,
            BadgeUri = Abs(c.BadgeUri),
            OrigBadgeUri = Abs(c.OrigBadgeUri),
            CurrentGround = grounds ? GroundShallow(GroundOrNull(c.GroundId)) : null,
            PreviousGrounds = grounds ? c.PreviousGroundIds.Select(GroundOrNull).Where(g => g != null).Select(GroundShallow).ToList() : new List<Ground>(),
            League = CompetitionOut(CompetitionOrNull(c.CompetitionId)),
        };

        private double Rating(int groundId)
        {
            var rs = _reviews.Where(r => r.GroundId == groundId && !r.Archived).ToList();
            return rs.Count == 0 ? 0 : Math.Round(rs.Average(r => r.Rating), 2);
        }

        private Ground GroundShallow(SGround g) => g == null ? null : new Ground
        {
            Id = g.Id,
            Name = g.Name,
            Capacity = g.Capacity,
            YearOpened = g.YearOpened,
            YearClosed = g.YearClosed,
            PitchDimensions = g.PitchDimensions,
            Address = g.Address,
            TelephoneTickets = g.TelephoneTickets,
            Location = g.Location,
            Latitude = g.Latitude,
            Longitude = g.Longitude,
            IsActive = g.IsActive,
            PhotoUri = Abs(g.PhotoUri) ?? _photos.Where(p => p.GroundId == g.Id).OrderByDescending(p => p.CreatedUtc).Select(p => p.Uri).FirstOrDefault(),
            Rating = Rating(g.Id),
            HomeOfClubId = HomeClub(g.Id)?.Id ?? 0,
        };

        /// <summary>A ground as one user sees it: clubs, reviews, photos, bookmark, statistics.</summary>
        private Ground GroundFull(SGround g, int userId, int homeClubId = 0)
        {
            if (g == null) return null;
            var ground = GroundShallow(g);
            var home = ClubOrNull(homeClubId) ?? HomeClub(g.Id);
            var photos = _photos.Where(p => p.GroundId == g.Id).OrderByDescending(p => p.CreatedUtc).ToList();
            var reviews = _reviews.Where(r => r.GroundId == g.Id && !r.Archived).OrderByDescending(r => r.CreatedUtc).ToList();

            ground.Clubs = _clubs.Where(c => c.GroundId == g.Id).Select(c => ClubOut(c)).ToList();
            ground.HistoryClubs = _clubs.Where(c => c.PreviousGroundIds.Contains(g.Id)).Select(c => ClubOut(c)).ToList();
            ground.HomeOfClub = ClubOut(home);
            ground.HomeOfClubId = home?.Id ?? 0;
            ground.PrimaryCompetition = CompetitionOut(CompetitionOrNull(home?.CompetitionId ?? 0));
            ground.SummaryPhotos = photos.Take(3).Select(PhotoOut).ToList();
            ground.TotalPhotos = photos.Count;
            ground.TopReviews = new ItemsSummary<Review> { Items = reviews.Take(3).Select(ReviewOut).ToList(), ItemsTotal = reviews.Count, Filters = new List<Filter>() };
            if (userId != 0)
            {
                ground.IsBookmarked = _bookmarks.Any(b => b.UserId == userId && b.GroundId == g.Id);
                ground.UsersReviewId = reviews.Where(r => r.CreatedById == userId).Select(r => (Guid?)r.Id).FirstOrDefault();
            }

            var visitors = _visits.Where(v => v.GroundId == g.Id).Select(v => UserOrNull(v.UserId)).Where(u => u != null && u.ClubId != 0);
            var mostBy = visitors.GroupBy(u => u.ClubId).OrderByDescending(x => x.Count()).FirstOrDefault();
            ground.Statistics = new GroundStatistics
            {
                MatchesRecorded = _matches.Count(m => m.GroundId == g.Id),
                VisitsRecorded = _visits.Count(v => v.GroundId == g.Id),
                MostVisitedBy = mostBy == null ? null : ClubOut(ClubOrNull(mostBy.Key), false),
            };
            return ground;
        }

        private GroundBasic GroundBasicOut(SGround g) => new GroundBasic
        {
            Id = g.Id,
            Name = g.Name,
            IsActive = g.IsActive,
            HomeOf = string.Join(", ", _clubs.Where(c => c.GroundId == g.Id || c.PreviousGroundIds.Contains(g.Id)).Select(c => c.Name)),
        };

        /// <summary>Fills a User (or Friend) from state, with IFollow/FollowsMe as the viewer sees them.</summary>
        private T UserOut<T>(SUser u, int viewerId) where T : User, new()
        {
            if (u == null) return null;
            return new T
            {
                Id = u.Id,
                FullName = u.FullName,
                TelephoneNumber = u.TelephoneNumber,
                EmailAddress = u.EmailAddress,
                EmailVerified = u.EmailVerified,
                AvatarId = u.AvatarId,
                RegionCode = u.RegionCode,
                IFollow = _follows.Contains((viewerId, u.Id)),
                FollowsMe = _follows.Contains((u.Id, viewerId)),
                PremiumExpiresOnUtc = u.PremiumExpiresOnUtc,
                HomeLocationType = u.HomeLocationType,
                HomeLocation = u.HomeLocation,
                DistanceType = u.DistanceType,
                Club = ClubOut(ClubOrNull(u.ClubId)),
            };
        }

        private User UserOut(SUser u, int viewerId = 0) => UserOut<User>(u, viewerId);

        private int TotalGrounds(int userId) => _visits.Where(v => v.UserId == userId).Select(v => v.GroundId).Distinct().Count();

        private Friend FriendOut(SUser u, int viewerId)
        {
            var f = UserOut<Friend>(u, viewerId);
            f.TotalGrounds = TotalGrounds(u.Id);
            return f;
        }

        private Photo PhotoOut(SPhoto p) => new Photo
        {
            Id = p.Id,
            Uri = p.Uri,
            IsLandscape = p.IsLandscape,
            CreatedById = p.CreatedById,
            CreatedUtc = p.CreatedUtc,
            DateTaken = p.DateTaken,
            Title = p.Title,
            GroundId = p.GroundId,
        };

        private Review ReviewOut(SReview r) => new Review
        {
            Id = r.Id,
            Title = r.Title,
            Content = r.Content,
            CreatedUtc = r.CreatedUtc,
            CreatedById = r.CreatedById,
            CreatedBy = UserOut(UserOrNull(r.CreatedById)),
            GroundId = r.GroundId,
            Ground = GroundShallow(GroundOrNull(r.GroundId)),
            Rating = r.Rating,
            Archived = r.Archived,
            Photos = _photos.Where(p => p.ReviewId == r.Id).Select(PhotoOut).ToList(),
        };

        private ItemsSummary<Review> ReviewPage(IEnumerable<SReview> reviews, int skip, int take)
        {
            var all = reviews.Where(r => !r.Archived).OrderByDescending(r => r.CreatedUtc).ToList();
            return new ItemsSummary<Review> { Items = Page(all, skip, take).Select(ReviewOut).ToList(), ItemsTotal = all.Count, Filters = new List<Filter>() };
        }

        private VisitInstance MatchOut(SMatch m) => new VisitInstance
        {
            Id = m.Id,
            GroundId = m.GroundId,
            Ground = GroundShallow(GroundOrNull(m.GroundId)),
            ImageUri = m.ImageUri,
            UserId = m.UserId,
            User = UserOut(UserOrNull(m.UserId)),
            Date = m.Date,
            ClubHomeId = m.ClubHomeId,
            ClubHome = ClubOut(ClubOrNull(m.ClubHomeId)),
            ClubVisitingId = m.ClubVisitingId,
            ClubVisiting = ClubOut(ClubOrNull(m.ClubVisitingId)),
            HomeTeamGoals = m.HomeGoals,
            AwayTeamGoals = m.AwayGoals,
            Notes = m.Notes,
            ActivityId = m.ActivityId,
            VisitId = m.VisitId,
            CompetitionType = m.CompetitionType,
            Photos = _photos.Where(p => p.MatchId == m.Id).Select(PhotoOut).ToList(),
        };

        private VisitSummary VisitSummaryOut(SVisit v)
        {
            var g = GroundOrNull(v.GroundId);
            var club = HomeClub(v.GroundId);
            var comp = CompetitionOrNull(club?.CompetitionId ?? 0);
            return new VisitSummary
            {
                Id = v.Id,
                UserId = v.UserId,
                GroundId = v.GroundId,
                GroundName = g?.Name,
                GroundIsActive = g?.IsActive ?? false,
                ClubId = club?.Id ?? 0,
                ClubName = club?.Name,
                BadgeUri = Abs(club?.BadgeUri),
                CompetitionName = comp?.Name,
                CompetitionSortOrder = comp?.SortOrder ?? 0,
                Date = v.Date,
                VisitType = v.VisitType,
                ActivityId = v.ActivityId,
                HasMatches = _matches.Any(m => m.UserId == v.UserId && m.GroundId == v.GroundId),
            };
        }

        private VisitCompact VisitCompactOut(SVisit v) => new VisitCompact
        {
            Id = v.Id,
            GroundId = v.GroundId,
            UserId = v.UserId,
            Date = v.Date,
            VisitType = v.VisitType,
            ActivityId = v.ActivityId,
            HasMatches = _matches.Any(m => m.UserId == v.UserId && m.GroundId == v.GroundId),
        };

        private MapPoint MapPointOut(SGround g) => new MapPoint { Lat = g.Latitude, Long = g.Longitude, Label = g.Name, Type = g.IsActive ? "Current" : "Historic" };

        private IEnumerable<SGround> VisitedGrounds(int userId) =>
            _visits.Where(v => v.UserId == userId).Select(v => v.GroundId)
                .Union(_matches.Where(m => m.UserId == userId).Select(m => m.GroundId))
                .Select(GroundOrNull).Where(g => g != null);
    }
}
