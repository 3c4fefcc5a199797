/*
 * Declares the activity feed: paged feed items, likes and comments on an activity chosen by its
 * type string and Guid, notifications and their read state, and posting or deleting status
 * updates.
 */
using RalteLix.Common.Models.Tx;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalteLix.Services.Interfaces
{
    public interface IFeedService
    {
        Task<bool> HasNotifications();

        Task<bool> LikeActivity(Guid thingId, string activityType);

        /// <summary>
        /// skip and take default to 0 and 20, which is the first page of twenty items.
        /// </summary>
        Task<List<EnhancedFeedItem>> UserFeed(bool forceRefresh, int skip = 0, int take = 20);

        Task<int> Comment(Guid visitId, string comment, string activityType);

        Task<IEnumerable<Comment>> ActivityComments(string activityType, Guid thingId);

        Task<IEnumerable<User>> ActivityLikes(string activityType, Guid thingId);

        Task<IEnumerable<Notification>> Notifications();

        Task<bool> ReadNotification(string notificationId);

        Task<bool> DeleteComment(int commentId);

        Task<StatusUpdate> AddStatusUpdate(string update);

        Task<bool> DeleteStatusUpdate(Guid updateId);
    }
}
