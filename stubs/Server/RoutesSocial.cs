// Stand-in for the app's REST backend: follows, contacts, profile, ranking, the timeline, status updates, likes, comments and notifications (follows/*, contacts/*, profile/*, Ranking/*, feed/*).
using System;
using System.Collections.Generic;
using System.Linq;
using RalteLix.Common.Models.Tx;

namespace RalteLix.Server
{
    internal partial class Api
    {
        private void MapSocial()
        {
            // ---- follows ----
            Map("follows/add", r =>
            {
                var src = Own(r, r.I("userSourceId"));
                var tgt = UserById(r.I("userTargetId"));
                if (src.Id == tgt.Id) return false;
                if (_follows.Add((src.Id, tgt.Id)))
                    Notify(tgt.Id, src.Id, $"follow-{src.Id}-{tgt.Id}", "Follow", Guid.Empty, "Followed", null);
                return true;
            });
            Map("follows/Unfollow", r => _follows.Remove((Own(r, r.I("userSourceId")).Id, r.I("userTargetId"))));
            Map("follows/enhancedfollowers", r =>
                Page(_follows.Where(f => f.Target == r.I("targetUserId")).Select(f => UserOrNull(f.Source)).Where(u => u != null).OrderBy(u => u.FullName), r.I("skip"), r.I("take", 20))
                    .Select(u => FriendOut(u, r.I("currentUserId"))).ToList());
            Map("follows/enhancedfollowing", r =>
                Page(_follows.Where(f => f.Source == r.I("targetUserId")).Select(f => UserOrNull(f.Target)).Where(u => u != null).OrderBy(u => u.FullName), r.I("skip"), r.I("take", 20))
                    .Select(u => FriendOut(u, r.I("currentUserId"))).ToList());
            Map("Follows/FollowedByCount", r => _follows.Count(f => f.Target == r.I("userSourceId")));
            Map("Follows/FollowingCount", r => _follows.Count(f => f.Source == r.I("userSourceId")));
            Map("Ranking/enhancedfollows", r =>
            {
                var me = r.I("userSourceId");
                var people = _follows.Where(f => f.Source == me).Select(f => UserOrNull(f.Target)).Where(u => u != null).ToList();
                // The user ranks among the people they follow (the app highlights their own row).
                if (people.Count > 0) people.Add(UserById(me));
                return people.Select(u => FriendOut(u, me)).OrderByDescending(f => f.TotalGrounds).ThenBy(f => f.FullName).ToList();
            });

            // ---- contacts ----
            Map("contacts/enhancedactivecontacts", r =>
            {
                var me = r.I("userid");
                var numbers = (r.Json<List<string>>() ?? new List<string>()).Select(Norm).ToHashSet();
                return _users.Where(u => u.Id != me && u.TelephoneNumber != null && numbers.Contains(Norm(u.TelephoneNumber)))
                    .Select(u => FriendOut(u, me)).ToList();
            });
            Map("contacts/enhancedsearch", r =>
            {
                var me = r.I("userid");
                var f = r.S("filter") ?? "";
                return Page(_users.Where(u => u.Id != me && (f.Trim() == "" || Has(u.FullName, f))).OrderBy(u => u.FullName), r.I("skip"), r.I("take", 20))
                    .Select(u => FriendOut(u, me)).ToList();
            });
            Map("contacts/GetUserInfo", r => UserOut(UserById(r.I("targetUserId")), r.I("currentUserId")));
            Map("contacts/users", r => Page(_users.OrderBy(u => u.Id), r.I("skip"), r.I("take", 20)).Select(u => UserOut(u, r.Me)).ToList());

            // ---- profile ----
            Map("profile", r => ProfileOut(UserById(int.TryParse(r.PathArg, out var id) ? id : 0), r.I("currentUserId")));

            // ---- ranking: a club's members by grounds visited ----
            Map("Ranking/Summary", r => new RankedView { RankingSections = Sections(Ranked(r.I("clubId"), r.I("userId")), r.I("userId")) });
            Map("Ranking/Full", r => Ranked(r.I("clubId"), r.Me));
            Map("Ranking/CubSummary", r => new RankedView { RankingSections = Sections(Ranked(r.I("clubId"), r.Me), 0) });

            // ---- feed ----
            Map("feed/enhancedtimeline", r => Timeline(r.I("userid"), r.I("skip"), r.I("take", 20)).Select(a => FeedOut(a, r.I("userid"))).ToList());
            Map("feed/timeline", r => Timeline(r.I("userid"), r.I("skip"), r.I("take", 20)).Select(a => FlatOut(FeedOut(a, r.I("userid")))).ToList());
            Map("feed/addstatusupdate", r =>
            {
                var u = Own(r, r.I("userId"));
                var text = string.IsNullOrWhiteSpace(r.Body) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<string>(r.Body);
                if (string.IsNullOrWhiteSpace(text)) throw new ApiError(400, "A status update needs some text");
                var s = new SStatus { Id = Guid.NewGuid(), UserId = u.Id, Content = text.Trim(), Date = DateTime.UtcNow, ActivityId = Guid.NewGuid().ToString() };
                _statuses.Add(s);
                _activities.Add(new SActivity { Id = s.ActivityId, Verb = ActivityType.StatusUpdate, UserId = u.Id, Date = s.Date, TargetId = s.Id, ClubId = u.ClubId });
                return new StatusUpdate { Id = s.Id, UserId = s.UserId, Content = s.Content, Date = s.Date, ActivityId = s.ActivityId };
            });
            Map("feed/deletestatusupdate", r =>
            {
                var u = Own(r, r.I("userId"));
                var s = _statuses.FirstOrDefault(x => x.Id == r.G("updateId") && x.UserId == u.Id);
                if (s == null) return false;
                _statuses.Remove(s);
                RemoveActivity(s.Id);
                return true;
            });
            Map("feed/like", r =>
            {
                var u = Own(r, r.I("userid"));
                var a = ActivityFor(r.G("thingId"));
                if (a == null) return false;
                if (_likes.Any(l => l.ThingId == a.TargetId && l.UserId == u.Id)) return true;
                _likes.Add(new SLike { ThingId = a.TargetId, ActivityType = r.S("activityType") ?? a.Verb, UserId = u.Id, Date = DateTime.UtcNow });
                Notify(a.UserId, u.Id, a.Id, a.Verb, a.TargetId, ReactionType.Liked, null);
                return true;
            });
            Map("feed/likes", r => _likes.Where(l => l.ThingId == r.G("thingId")).OrderBy(l => l.Date).Select(l => UserOut(UserOrNull(l.UserId), r.Me)).Where(x => x != null).ToList());
            Map("feed/comment", r =>
            {
                var c = r.Json<Comment>();
                var u = Own(r, c.UserId == 0 ? r.Me : c.UserId);
                if (string.IsNullOrWhiteSpace(c.Content)) throw new ApiError(400, "A comment needs some text");
                var a = ActivityFor(r.G("targetId")) ?? throw new ApiError(404, "Unknown activity");
                var s = new SComment { Id = _nextCommentId++, ThingId = a.TargetId, ActivityId = a.Id, UserId = u.Id, Content = c.Content.Trim(), Date = DateTime.UtcNow };
                _comments.Add(s);
                Notify(a.UserId, u.Id, a.Id, a.Verb, a.TargetId, ReactionType.Commented, s.Content);
                return s.Id;
            });
            Map("feed/comments", r => _comments.Where(c => c.ThingId == r.G("thingId")).OrderBy(c => c.Date).Select(c =>
            {
                var u = UserOrNull(c.UserId);
                return new Comment { Id = c.Id, activityId = c.ActivityId, UserId = c.UserId, UserName = u?.FullName, UserAvatarId = u?.AvatarId, Content = c.Content, Date = c.Date };
            }).ToList());
            Map("feed/deletecomment", r =>
            {
                var u = Own(r, r.I("userId"));
                var c = _comments.FirstOrDefault(x => x.Id == r.I("commentId"));
                if (c == null || (c.UserId != u.Id && ActivityFor(c.ThingId)?.UserId != u.Id)) return false;
                _comments.Remove(c);
                return true;
            });

            // ---- notifications ----
            Map("feed/notifications", r =>
            {
                var u = Own(r, r.I("userId"));
                var mine = _notifications.Where(n => n.OwnerId == u.Id).OrderByDescending(n => n.Date).ToList();
                var list = mine.Select(n =>
                {
                    var actor = UserOrNull(n.ActorId);
                    return new Notification
                    {
                        Id = n.Id, ActivityId = n.ActivityId, UserId = n.ActorId, UserName = actor?.FullName, UserAvatarId = actor?.AvatarId,
                        ActivityType = n.ActivityType, TargetId = n.TargetId, Content = Describe(n, actor), Seen = n.Seen, Read = n.Read, Verb = n.Verb, Date = n.Date,
                    };
                }).ToList();
                foreach (var n in mine) n.Seen = true;
                return list;
            });
            Map("feed/unseennotifications", r => _notifications.Count(n => n.OwnerId == Own(r, r.I("userId")).Id && !n.Seen));
            Map("feed/readnotification", r =>
            {
                var u = Own(r, r.I("userId"));
                var id = r.S("notificationId") ?? "";
                var hits = _notifications.Where(n => n.OwnerId == u.Id && (n.ActivityId == id || n.Id.ToString() == id)).ToList();
                foreach (var n in hits) n.Read = n.Seen = true;
                return hits.Count > 0;
            });
        }

        // ---- activities ----

        private void AddActivity(string verb, int userId, DateTime date, Guid targetId, int clubId) =>
            _activities.Add(new SActivity { Id = Guid.NewGuid().ToString(), Verb = verb, UserId = userId, Date = date, TargetId = targetId, ClubId = clubId });

        /// <summary>Drops the feed entry of a removed thing with its likes, comments and notifications.</summary>
        private void RemoveActivity(Guid targetId)
        {
            _activities.RemoveAll(a => a.TargetId == targetId);
            _likes.RemoveAll(l => l.ThingId == targetId);
            _comments.RemoveAll(c => c.ThingId == targetId);
            _notifications.RemoveAll(n => n.TargetId == targetId && targetId != Guid.Empty);
        }

        /// <summary>What a notification says: who did what to which of the owner's things.</summary>
        private static string Describe(SNotification n, SUser actor)
        {
            var who = $"<b>{actor?.FullName}</b>";
            var thing = n.ActivityType == ActivityType.StatusUpdate ? "status update" : n.ActivityType.ToLowerInvariant();
            if (n.Verb == ReactionType.Liked) return $"{who} liked your {thing}";
            if (n.Verb == ReactionType.Commented) return $"{who} commented on your {thing}: {n.Content}";
            return $"{who} started following you";
        }

        private SActivity ActivityFor(Guid thingId) => _activities.FirstOrDefault(a => a.TargetId == thingId);

        private void Notify(int ownerId, int actorId, string activityId, string activityType, Guid targetId, string verb, string content)
        {
            if (ownerId == actorId || UserOrNull(ownerId) == null) return;
            _notifications.Add(new SNotification
            {
                Id = _nextNotificationId++, OwnerId = ownerId, ActorId = actorId, ActivityId = activityId, ActivityType = activityType,
                TargetId = targetId, Content = content, Verb = verb, Date = DateTime.UtcNow,
            });
        }

        /// <summary>What the user and the people they follow did, newest first.</summary>
        private IEnumerable<SActivity> Timeline(int userId, int skip, int take) =>
            Page(_activities.Where(a => a.UserId == userId || _follows.Contains((userId, a.UserId))).OrderByDescending(a => a.Date), skip, take).ToList();

        private EnhancedFeedItem FeedOut(SActivity a, int viewer)
        {
            var item = new EnhancedFeedItem
            {
                SourceUser = UserOut(UserOrNull(a.UserId), viewer),
                Verb = a.Verb,
                ActivityDate = a.Date,
                ActivityId = a.Id,
                TargetEntityId = a.TargetId,
                Club = ClubOut(ClubOrNull(a.ClubId)),
                TotalLikes = _likes.Count(l => l.ThingId == a.TargetId),
                TotalComments = _comments.Count(c => c.ThingId == a.TargetId),
                LikedByCurrentUser = _likes.Any(l => l.ThingId == a.TargetId && l.UserId == viewer),
            };
            switch (a.Verb)
            {
                case ActivityType.Visit:
                    var v = _visits.FirstOrDefault(x => x.Id == a.TargetId);
                    item.Ground = GroundShallow(GroundOrNull(v?.GroundId ?? 0));
                    break;
                case ActivityType.Match:
                    var m = _matches.FirstOrDefault(x => x.Id == a.TargetId);
                    if (m == null) break;
                    item.Ground = GroundShallow(GroundOrNull(m.GroundId));
                    item.Club = ClubOut(ClubOrNull(m.ClubHomeId));
                    item.ImageUri = m.ImageUri;
                    item.Content = m.Notes;
                    item.MatchInfo = new AdditionalMatchInfo
                    {
                        AwayClub = ClubOut(ClubOrNull(m.ClubVisitingId)), MatchDate = m.Date, HomeGoals = m.HomeGoals, AwayGoals = m.AwayGoals,
                        HasMatchNotes = !string.IsNullOrWhiteSpace(m.Notes), CompetitionType = m.CompetitionType,
                    };
                    break;
                case ActivityType.StatusUpdate:
                    item.Content = _statuses.FirstOrDefault(x => x.Id == a.TargetId)?.Content;
                    break;
            }
            return item;
        }

        private static FeedItem FlatOut(EnhancedFeedItem e) => new FeedItem
        {
            SourceUserId = e.SourceUser?.Id ?? 0, SourceUserName = e.SourceUser?.FullName, SourceAvatarId = e.SourceUser?.AvatarId,
            SourceUserClubBagdeUri = e.SourceUser?.Club?.BadgeUri, Verb = e.Verb, GroundId = e.Ground?.Id ?? 0, GroundName = e.Ground?.Name,
            GroundIsActive = e.Ground?.IsActive ?? false, ActivityDate = e.ActivityDate, ClubId = e.Club?.Id ?? 0, ClubName = e.Club?.Name,
            ClubBadgeUri = e.Club?.BadgeUri, AwayClubId = e.MatchInfo?.AwayClub?.Id ?? 0, AwayClubName = e.MatchInfo?.AwayClub?.Name,
            AwayClubBadgeUri = e.MatchInfo?.AwayClub?.BadgeUri, ImageUri = e.ImageUri, TotalLikes = e.TotalLikes, TotalComments = e.TotalComments,
            LikedByCurrentUser = e.LikedByCurrentUser, ActivityId = e.ActivityId, TargetEntityId = e.TargetEntityId,
            MatchDate = e.MatchInfo?.MatchDate ?? default, HomeGoals = e.MatchInfo?.HomeGoals ?? 0, AwayGoals = e.MatchInfo?.AwayGoals ?? 0,
            HasMatchNotes = e.MatchInfo?.HasMatchNotes ?? false, Content = e.Content,
        };

        // ---- ranking ----

        /// <summary>A club's members by distinct grounds visited; equal counts share a rank (1, 1, 3).</summary>
        private List<RankedFriend> Ranked(int clubId, int viewer)
        {
            var members = _users.Where(u => u.ClubId == clubId && clubId != 0).Select(u =>
            {
                var f = UserOut<RankedFriend>(u, viewer);
                f.TotalGrounds = TotalGrounds(u.Id);
                return f;
            }).OrderByDescending(f => f.TotalGrounds).ThenBy(f => f.FullName).ToList();
            foreach (var f in members) f.Ranking = 1 + members.Count(o => o.TotalGrounds > f.TotalGrounds);
            return members;
        }

        /// <summary>Up to 10 members in one section; otherwise the top 5, then the user and two either side.</summary>
        private static List<List<RankedFriend>> Sections(List<RankedFriend> all, int userId)
        {
            if (all.Count <= 10) return new List<List<RankedFriend>> { all };
            var idx = all.FindIndex(f => f.Id == userId);
            if (idx < 0 || idx < 5) return new List<List<RankedFriend>> { all.Take(5).ToList() };
            int from = idx - 2, to = Math.Min(all.Count - 1, idx + 2);
            if (from <= 5) return new List<List<RankedFriend>> { all.Take(to + 1).ToList() };
            return new List<List<RankedFriend>> { all.Take(5).ToList(), all.Skip(from).Take(to - from + 1).ToList() };
        }

        // ---- profile ----

        private Profile ProfileOut(SUser u, int viewer)
        {
            var visits = _visits.Where(v => v.UserId == u.Id).OrderByDescending(v => v.Date).ToList();
            var matches = MatchesOf(u.Id).ToList();
            var achievements = _achievements.Select(a => AchievementOut<AchievementSummary>(a, u.Id)).ToList();
            var grounds = VisitedGrounds(u.Id).ToList();
            return new Profile
            {
                UserDetails = UserOut(u, viewer),
                TotalFollowers = _follows.Count(f => f.Target == u.Id),
                TotalFollowing = _follows.Count(f => f.Source == u.Id),
                TotalAchievements = achievements.Count(a => a.Required > 0 && a.Achieved >= a.Required),
                TotalMatchVisits = visits.Count(v => v.VisitType == 1),
                TotalTourVisits = visits.Count(v => v.VisitType == 2),
                TotalMatches = matches.Count,
                Distances = new DistanceSummary
                {
                    MatchesMetersTravelled = matches.Sum(m => TripMetres(u, m.GroundId)),
                    GroundsMetersTravelled = visits.Select(v => v.GroundId).Distinct().Sum(g => TripMetres(u, g)),
                },
                MappedVisits = grounds.Select(MapPointOut).ToList(),
                Achievements = achievements,
                MatchVisits = visits.Where(v => v.VisitType == 1).Select(VisitSummaryOut).ToList(),
                ToursVisits = visits.Where(v => v.VisitType == 2).Select(VisitSummaryOut).ToList(),
                Matches = matches.Select(MatchOut).ToList(),
                Reviews = ReviewPage(_reviews.Where(x => x.CreatedById == u.Id), 0, 2),
                GroundsMappable = grounds.Select(g => new[] { g.Latitude, g.Longitude }).ToList(),
            };
        }
    }
}
