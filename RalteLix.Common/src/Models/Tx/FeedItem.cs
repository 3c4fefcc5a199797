/*
 * Activity-feed models. BaseFeedItem carries the acting user, a Verb and an optional date, and
 * JoinedFeedItem and VisitedFeedItem add club or ground details for those two activity shapes.
 * FeedItem is a flat record that holds the source and target users, the ground, the home and away
 * clubs, the match score and the reaction counts in one object. EnhancedFeedItem holds the same
 * kind of information as nested User, Ground, Club and AdditionalMatchInfo objects. The
 * user-centric feed types report their owning user through GetUserId.
 */
using System;
using System.Collections.Generic;

namespace RalteLix.Common.Models.Tx
{
    public class BaseFeedItem : IUserCentricEntity
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string UserAvatarId { get; set; }
        public string Verb { get; set; }
        public DateTime? Date { get; set; }
        
        /// <summary>
        /// Returns the acting user's id, which the joined and visited subclasses inherit unchanged.
        /// </summary>
        public int GetUserId()
        {
            return UserId;
        }
    }

    public class JoinedFeedItem : BaseFeedItem
    {
        public int ClubId { get; set; }
        public string ClubName { get; set; }
        public string ClubBadgeUri { get; set; }
    }

    public class VisitedFeedItem : BaseFeedItem
    {
        public int GroundId { get; set; }
        public string GroundName { get; set; }
        public bool GroundIsActive { get; set; }
    }

    /// <summary>
    /// Pairs a ClickActionType with an optional external link for a feed item.
    /// </summary>
    public class FeedItemClickAction
    {
        public string ExternalLink { get; set; }

        public ClickActionType Type { get; set; }
    }

    public class EnhancedFeedItem
    {
        /// <summary>
        /// SourceUser and TargetUser are full User objects here, where FeedItem keeps only their
        /// ids, names and avatars.
        /// </summary>
        public User SourceUser { get; set; }
        public User TargetUser { get; set; }
        public string Verb { get; set; }
        public Ground Ground { get; set; }
        public Club Club { get; set; }
        /// <summary>
        /// Holds the match details in a single nested object; FeedItem spreads the same values
        /// across its own fields.
        /// </summary>
        public AdditionalMatchInfo MatchInfo { get; set; }
        public DateTime? ActivityDate { get; set; }
        public string ImageUri { get; set; }
        public FeedItemClickAction ClickAction { get; set; }
        public int TotalLikes { get; set; }
        public int TotalComments { get; set; }
        public bool LikedByCurrentUser { get; set; }
        public string ActivityId { get; set; }
        /// <summary>
        /// Guid of the entity the activity refers to, kept separate from the string ActivityId.
        /// </summary>
        public Guid TargetEntityId { get; set; }
        public string Content { get; set; }
    }

    /// <summary>
    /// Match details for an enhanced feed item: the away club, date, score, notes flag and
    /// competition type; no home club is held here.
    /// </summary>
    public class AdditionalMatchInfo
    {
        public Club AwayClub { get; set; }
        /// <summary>
        /// Non-nullable, so it holds DateTime.MinValue unless it is set.
        /// </summary>
        public DateTime MatchDate { get; set; }
        public int HomeGoals { get; set; }
        public int AwayGoals { get; set; }
        public bool HasMatchNotes { get; set; }
        public CompetitionType CompetitionType { get; set; }
    }

    public class FeedItem : IUserCentricEntity
    {
        public int SourceUserId { get; set; }
        public string SourceUserName { get; set; }
        public string SourceAvatarId { get; set; }
        public string SourceUserClubBagdeUri { get; set; }
        public int TargetUserId { get; set; }
        public string TargetUserName { get; set; }
        public string TargetAvatarId { get; set; }
        public string Verb { get; set; }
        /// <summary>
        /// Ground and club ids are plain ints, so they read 0 when the item carries no ground or
        /// club.
        /// </summary>
        public int GroundId { get; set; }
        public string GroundName { get; set; }
        public bool GroundIsActive { get; set; }
        public DateTime? ActivityDate { get; set; }
        public int ClubId { get; set; }
        public string ClubName { get; set; }
        public string ClubBadgeUri { get; set; }
        /// <summary>
        /// The away side is kept apart from ClubId, ClubName and ClubBadgeUri, with HomeGoals and
        /// AwayGoals below giving the score.
        /// </summary>
        public int AwayClubId { get; set; }
        public string AwayClubName { get; set; }
        public string AwayClubBadgeUri { get; set; }
        public string ImageUri { get; set; }
        public int TotalLikes { get; set; }
        public int TotalComments { get; set; }
        public bool LikedByCurrentUser { get; set; }
        public string ActivityId { get; set; }
        public Guid TargetEntityId { get; set; }
        /// <summary>
        /// Unlike ActivityDate, this is non-nullable, so items without a match carry
        /// DateTime.MinValue.
        /// </summary>
        public DateTime MatchDate { get; set; }
        public int HomeGoals { get; set; }
        public int AwayGoals { get; set; }
        public bool HasMatchNotes { get; set; }
        public string Content { get; set; }

        /// <summary>
        /// Returns SourceUserId and not TargetUserId, so ownership follows the source user.
        /// </summary>
        public int GetUserId()
        {
            return SourceUserId;
        }
    }

    /// <summary>
    /// Gathers feed items under one Verb with a Total count; only Verb and Total are public.
    /// </summary>
    public class GroupedFeedItem
    {
        public string Verb { get; set; }
        private IEnumerable<FeedItem> Visits { get; set; }
        private IEnumerable<FeedItem> Joins { get; set; }
        public int Total { get; set; }
    }
}
