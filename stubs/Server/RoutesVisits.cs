// Stand-in for the app's REST backend: visits, matches, maps, reviews, photo uploads and favourites (visits/*, matches/*, Mapping/*, reviews/*, image/*, */gallery, bookmarks/*).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalteLix.Common.Models.Tx;

namespace RalteLix.Server
{
    internal partial class Api
    {
        private void MapVisits()
        {
            // ---- visits (a ground ticked off: 1 = match visit, 2 = tour) ----
            Map("visits/all", r => _visits.Where(v => v.UserId == r.I("userid")).OrderByDescending(v => v.Date).Select(VisitSummaryOut).ToList());
            Map("visits/mappable", r => VisitedGrounds(r.I("userid")).Select(g => new VisitMappable { GroundId = g.Id, Lat = g.Latitude, Long = g.Longitude }).ToList());
            Map("visits/add", r =>
            {
                var v = r.Json<VisitCompact>();
                var u = Own(r, v.UserId == 0 ? r.Me : v.UserId);
                return EnsureVisit(u.Id, GroundById(v.GroundId).Id, v.VisitType == 2 ? 2 : 1, v.Date == default ? DateTime.UtcNow : v.Date, true).Id;
            });
            Map("visits/remove", r =>
            {
                var u = Own(r, r.I("userId"));
                var v = _visits.FirstOrDefault(x => x.Id == r.G("visitId") && x.UserId == u.Id);
                if (v == null) return false;
                _visits.Remove(v);
                RemoveActivity(v.Id);
                return true;
            });

            // ---- matches (VisitInstance) ----
            Map("visits/addvisitinstance", r =>
            {
                var vi = r.Json<VisitInstance>();
                var u = Own(r, vi.UserId == 0 ? r.Me : vi.UserId);
                var m = new SMatch { Id = Guid.NewGuid(), UserId = u.Id, ActivityId = Guid.NewGuid().ToString() };
                CopyMatch(vi, m);
                _matches.Add(m);
                AttachPhotos(vi.Photos, u.Id, m.GroundId, matchId: m.Id);
                if (string.IsNullOrEmpty(m.ImageUri)) m.ImageUri = _photos.Where(p => p.MatchId == m.Id).Select(p => p.Uri).FirstOrDefault();
                _activities.Add(new SActivity { Id = m.ActivityId, Verb = ActivityType.Match, UserId = u.Id, Date = DateTime.UtcNow, TargetId = m.Id, ClubId = m.ClubHomeId });
                return m.Id;
            });
            Map("visits/updatevisitinstance", r =>
            {
                var vi = r.Json<VisitInstance>();
                var m = _matches.FirstOrDefault(x => x.Id == vi.Id) ?? throw new ApiError(404, "Unknown match");
                Own(r, m.UserId);
                CopyMatch(vi, m);
                var before = _photos.Where(p => p.MatchId == m.Id).ToList();
                foreach (var p in before) p.MatchId = null;
                AttachPhotos(vi.Photos, m.UserId, m.GroundId, matchId: m.Id);
                _photos.RemoveAll(p => before.Contains(p) && p.MatchId == null && p.ReviewId == null);
                return m.Id;
            });
            Map("visits/visitinstance", r => MatchOut(_matches.FirstOrDefault(m => m.Id == r.G("visitInstanceId")) ?? throw new ApiError(404, "Unknown match")));
            Map("visits/visitinstancesbyground", r => MatchesOf(Target(r)).Where(m => m.GroundId == r.I("groundId")).Select(MatchOut).ToList());
            Map("visits/visitinstances", r => MatchesOf(Target(r)).Select(MatchOut).ToList());
            Map("visits/deletevisitinstance", r =>
            {
                var u = Own(r, r.I("userId"));
                var m = _matches.FirstOrDefault(x => x.Id == r.G("visitInstanceId") && x.UserId == u.Id);
                if (m == null) return false;
                _matches.Remove(m);
                _photos.RemoveAll(p => p.MatchId == m.Id);
                RemoveActivity(m.Id);
                return true;
            });
            Map("matches/byseason", r =>
            {
                var u = UserById(r.I("userId"));
                var season = r.I("seasonStartYear");
                var filter = r.B("filterByClub", true) && u.ClubId != 0;
                return MatchesOf(u.Id).Where(m => InSeason(m.Date, season) && (!filter || m.ClubHomeId == u.ClubId || m.ClubVisitingId == u.ClubId)).Select(MatchOut).ToList();
            });
            Map("matches/gallery", r => _photos.Where(p => p.MatchId == r.G("matchId")).Select(PhotoOut).ToList());

            // ---- maps ----
            Map("Mapping/ExtendedVisitedGroundsByUserId", r => VisitedGrounds(r.I("targetUserId")).Select(MapPointOut).ToList());
            Map("Mapping/VisitedGroundsBySeason", r =>
                MatchesOf(r.I("userId")).Where(m => InSeason(m.Date, r.I("seasonStartYear"))).Select(m => m.GroundId).Distinct()
                    .Select(GroundOrNull).Where(g => g != null).Select(MapPointOut).ToList());

            // ---- reviews ----
            Map("reviews/add", r =>
            {
                var x = r.Json<Review>();
                var u = Own(r, x.CreatedById == 0 ? r.Me : x.CreatedById);
                var s = new SReview { Id = Guid.NewGuid(), CreatedById = u.Id, GroundId = GroundById(x.GroundId).Id, CreatedUtc = DateTime.UtcNow };
                CopyReview(x, s);
                _reviews.Add(s);
                AttachPhotos(x.Photos, u.Id, s.GroundId, reviewId: s.Id);
                return s.Id;
            });
            Map("reviews/update", r =>
            {
                var x = r.Json<Review>();
                var s = _reviews.FirstOrDefault(q => q.Id == x.Id) ?? throw new ApiError(404, "Unknown review");
                Own(r, s.CreatedById);
                CopyReview(x, s);
                var before = _photos.Where(p => p.ReviewId == s.Id).ToList();
                foreach (var p in before) p.ReviewId = null;
                AttachPhotos(x.Photos, s.CreatedById, s.GroundId, reviewId: s.Id);
                _photos.RemoveAll(p => before.Contains(p) && p.MatchId == null && p.ReviewId == null);
                return s.Id;
            });
            Map("reviews/delete", r =>
            {
                var u = Own(r, r.I("userId"));
                var s = _reviews.FirstOrDefault(q => q.Id == r.G("reviewId") && q.CreatedById == u.Id);
                if (s == null) return false;
                _reviews.Remove(s);
                _photos.RemoveAll(p => p.ReviewId == s.Id);
                return true;
            });
            Map("reviews/review", r => ReviewOut(_reviews.FirstOrDefault(q => q.Id == r.G("reviewId")) ?? throw new ApiError(404, "Unknown review")));
            Map("reviews/reviewsbyground", r => ReviewPage(_reviews.Where(q => q.GroundId == r.I("groundId")), r.I("skip"), r.I("take", 20)));
            Map("reviews/reviewsbyuser", r => ReviewPage(_reviews.Where(q => q.CreatedById == r.I("userId")), r.I("skip"), r.I("take", 20)));
            Map("reviews/byseason", r => ReviewPage(_reviews.Where(q => q.CreatedById == r.I("userId") && InSeason(q.CreatedUtc, r.I("seasonStartYear"))), r.I("skip"), r.I("take", 20)));
            Map("reviews/all", r => ReviewPage(_reviews, r.I("skip"), r.I("take", 20)));
            Map("reviews/gallery", r => _photos.Where(p => p.ReviewId == r.G("reviewId")).Select(PhotoOut).ToList());

            // ---- galleries ----
            Map("grounds/gallery", r => _photos.Where(p => p.GroundId == r.I("groundId")).OrderByDescending(p => p.CreatedUtc).Select(PhotoOut).ToList());
            Map("season/gallery", r =>
            {
                int userId = r.I("userId"), start = r.I("endYear") - 1;
                var matchIds = MatchesOf(userId).Where(m => InSeason(m.Date, start)).Select(m => m.Id).ToHashSet();
                var reviewIds = _reviews.Where(q => q.CreatedById == userId && InSeason(q.CreatedUtc, start)).Select(q => q.Id).ToHashSet();
                return _photos.Where(p => (p.MatchId != null && matchIds.Contains(p.MatchId.Value)) || (p.ReviewId != null && reviewIds.Contains(p.ReviewId.Value)))
                    .Select(PhotoOut).ToList();
            });

            // ---- uploads: the bytes are kept and served under /media/ ----
            Map("image/uploadandresizegroundimage", r =>
            {
                var id = StoreMedia(r);
                var p = new SPhoto { Id = Guid.NewGuid(), Uri = RootUrl + "media/images/" + id, IsLandscape = IsLandscape(r.File), CreatedById = r.Me, CreatedUtc = DateTime.UtcNow };
                _photos.Add(p);
                return PhotoOut(p);
            });
            Map("image/updateavatar", r =>
            {
                var id = StoreMedia(r);
                UserById(r.Me).AvatarId = id;
                return id;
            });
            Map("image/upload", r => RootUrl + "media/" + (string.IsNullOrEmpty(r.S("location")) ? "images" : r.S("location").Trim('/')) + "/" + StoreMedia(r, r.S("extension")));

            // ---- favourites ----
            Map("grounds/bookmarked", r =>
                _bookmarks.Where(b => b.UserId == r.I("userId")).OrderByDescending(b => b.CreatedUtc)
                    .Select(b => GroundFull(GroundOrNull(b.GroundId), r.I("userId"))).Where(g => g != null).ToList());
            Map("bookmarks/add", r =>
            {
                var b = r.Json<Bookmark>();
                var u = Own(r, b.CreatedById == 0 ? r.Me : b.CreatedById);
                var g = GroundById(b.GroundId);
                var existing = _bookmarks.FirstOrDefault(x => x.UserId == u.Id && x.GroundId == g.Id);
                if (existing != null) return existing.Id;
                var s = new SBookmark { Id = Guid.NewGuid(), UserId = u.Id, GroundId = g.Id, CreatedUtc = DateTime.UtcNow };
                _bookmarks.Add(s);
                return s.Id;
            });
            Map("bookmarks/remove", r =>
            {
                var u = Own(r, r.I("userId"));
                return _bookmarks.RemoveAll(b => b.UserId == u.Id && b.GroundId == r.I("groundId")) > 0;
            });
        }

        /// <summary>targetUserId when given, else userId.</summary>
        private static int Target(Req r) => r.I("targetUserId") != 0 ? r.I("targetUserId") : r.I("userId");

        private IEnumerable<SMatch> MatchesOf(int userId) => _matches.Where(m => m.UserId == userId).OrderByDescending(m => m.Date);

        /// <summary>The one visit of a user to a ground of a type; made (with a feed entry when asked) if missing.</summary>
        private SVisit EnsureVisit(int userId, int groundId, int type, DateTime date, bool withActivity)
        {
            var v = _visits.FirstOrDefault(x => x.UserId == userId && x.GroundId == groundId && x.VisitType == type);
            if (v != null) return v;
            v = new SVisit { Id = Guid.NewGuid(), UserId = userId, GroundId = groundId, VisitType = type, Date = date, ActivityId = Guid.NewGuid().ToString() };
            _visits.Add(v);
            if (withActivity)
                _activities.Add(new SActivity { Id = v.ActivityId, Verb = ActivityType.Visit, UserId = userId, Date = DateTime.UtcNow, TargetId = v.Id, ClubId = HomeClub(groundId)?.Id ?? 0 });
            return v;
        }

        /// <summary>Copies a posted match; the ground defaults to the home club's, and the match visit (type 1) is linked or made.</summary>
        private void CopyMatch(VisitInstance vi, SMatch m)
        {
            var home = ClubById(vi.ClubHomeId);
            var away = ClubById(vi.ClubVisitingId);
            m.ClubHomeId = home.Id;
            m.ClubVisitingId = away.Id;
            m.GroundId = GroundById(vi.GroundId != 0 ? vi.GroundId : home.GroundId).Id;
            m.HomeGoals = Math.Max(0, vi.HomeTeamGoals);
            m.AwayGoals = Math.Max(0, vi.AwayTeamGoals);
            m.Date = vi.Date == default ? DateTime.UtcNow : vi.Date;
            m.Notes = vi.Notes;
            m.ImageUri = string.IsNullOrEmpty(vi.ImageUri) ? null : vi.ImageUri;
            m.CompetitionType = Enum.IsDefined(typeof(CompetitionType), vi.CompetitionType) ? vi.CompetitionType : CompetitionType.League;
            m.VisitId = EnsureVisit(m.UserId, m.GroundId, 1, m.Date, false).Id;
        }

        private static void CopyReview(Review x, SReview s)
        {
            s.Title = x.Title;
            s.Content = x.Content;
            s.Rating = Math.Max(0, Math.Min(5, x.Rating));
            s.Archived = x.Archived;
        }

        /// <summary>Links posted photos (found by id or by Uri, e.g. an earlier upload) to a match or review.</summary>
        private void AttachPhotos(IEnumerable<Photo> photos, int userId, int groundId, Guid? matchId = null, Guid? reviewId = null)
        {
            foreach (var p in photos ?? Enumerable.Empty<Photo>())
            {
                if (p == null || (p.Id == Guid.Empty && string.IsNullOrEmpty(p.Uri))) continue;
                var s = _photos.FirstOrDefault(x => (p.Id != Guid.Empty && x.Id == p.Id) || (!string.IsNullOrEmpty(p.Uri) && x.Uri == p.Uri && x.CreatedById == userId && x.MatchId == null && x.ReviewId == null))
                        ?? _photos.FirstOrDefault(x => !string.IsNullOrEmpty(p.Uri) && x.Uri == p.Uri && x.CreatedById == userId);
                if (s == null)
                {
                    s = new SPhoto { Id = Guid.NewGuid(), Uri = p.Uri, IsLandscape = p.IsLandscape, CreatedById = userId, CreatedUtc = DateTime.UtcNow };
                    _photos.Add(s);
                }
                if ((matchId != null && s.MatchId != null && s.MatchId != matchId) || (reviewId != null && s.ReviewId != null && s.ReviewId != reviewId))
                {
                    s = new SPhoto { Id = Guid.NewGuid(), Uri = s.Uri, IsLandscape = s.IsLandscape, CreatedById = userId, CreatedUtc = DateTime.UtcNow };
                    _photos.Add(s);
                }
                s.GroundId = groundId;
                s.Title = p.Title ?? s.Title;
                s.DateTaken = p.DateTaken ?? s.DateTaken;
                if (matchId != null) s.MatchId = matchId;
                if (reviewId != null) s.ReviewId = reviewId;
            }
        }

        /// <summary>Keeps the uploaded file; returns its media id (a new Guid plus the file's extension).</summary>
        private string StoreMedia(Req r, string extension = null)
        {
            if (r.File == null || r.File.Length == 0) throw new ApiError(400, "A file is required");
            var ext = extension ?? Path.GetExtension(r.FileName ?? "");
            if (string.IsNullOrEmpty(ext)) ext = ".jpg";
            if (!ext.StartsWith(".")) ext = "." + ext;
            var id = Guid.NewGuid().ToString("N") + ext.ToLowerInvariant();
            var type = ext.ToLowerInvariant() switch
            {
                ".png" => "image/png",
                ".gif" => "image/gif",
                ".svg" => "image/svg+xml",
                ".webp" => "image/webp",
                _ => "image/jpeg",
            };
            _media[id] = new Media { Bytes = r.File, ContentType = type };
            return id;
        }

        /// <summary>Wider than tall, read from a PNG, GIF or JPEG header; false when the size can't be read.</summary>
        private static bool IsLandscape(byte[] b)
        {
            var size = ImageSize(b);
            return size != null && size.Value.W > size.Value.H;
        }

        private static (int W, int H)? ImageSize(byte[] b)
        {
            if (b == null || b.Length < 24) return null;
            if (b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
            if (b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
                return (b[6] | (b[7] << 8), b[8] | (b[9] << 8));
            if (b[0] == 0xFF && b[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < b.Length)
                {
                    if (b[i] != 0xFF) { i++; continue; }
                    int marker = b[i + 1];
                    int len = (b[i + 2] << 8) | b[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return ((b[i + 7] << 8) | b[i + 8], (b[i + 5] << 8) | b[i + 6]);
                    i += 2 + len;
                }
            }
            return null;
        }
    }
}
