/*
 * Each method gets an API client from the factory on every call and passes along its arguments
 * plus Authentication.CurrentUser.Id, so a signed-in user must exist before any of them runs. Only
 * Comment catches errors, turning them into -1 through the private CommentOnActivity helper. Every
 * other call lets API failures reach the caller.
 */
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Caching.Memory;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using TinyMessenger;

namespace RalteLix.Services
{
    /// <summary>
    /// Feed, comment, like and notification calls. Each one is scoped to the current user's id.
    /// </summary>
    public class FeedService : ServiceBase, IFeedService
    {
        /// <summary>
        /// All dependencies go straight to ServiceBase, which supplies the Api and Authentication
        /// members used below.
        /// </summary>
        public FeedService(INavigationService navigation,
            IMemoryCache cache,
            ICacheService offlineCache,
            IErrorService error,
            INetworkService network,
            IAuthenticationService authentication,
            IApiClientFactory apiClientFactory,
            ITinyMessengerHub messaging)
            : base(navigation, cache, offlineCache, error, network, authentication, apiClientFactory, messaging)
        {
        }

        public async Task<bool> HasNotifications()
        {
            // True only when the unseen notification count is above zero.
            return await Api.GetApiClient().UnseenNotifications(Authentication.CurrentUser.Id) > 0;
        }

        public async Task<bool> LikeActivity(Guid thingId, string activityType)
        {
            // The thing id and activity type pair also keys ActivityComments and ActivityLikes,
            // but those methods take the type first.
            return await Api.GetApiClient().Like(thingId, activityType, Authentication.CurrentUser.Id);
        }

        /// <summary>
        /// Pages with skip and take, 20 items by default.
        /// </summary>
        public async Task<List<EnhancedFeedItem>> UserFeed(bool forceRefresh, int skip = 0, int take = 20)
        {
            // For example, skip 20 with take 20 asks for the second page of twenty items.
            return await Api.GetApiClient().EnhancedFeed(Authentication.CurrentUser.Id, skip, take);
        }

        private async Task<int> CommentOnActivity(Guid targetId, string comment, string verb)
        {
            // Only the content and the author's id are set. All other Comment fields keep their
            // defaults.
            Comment cmnt = new Comment
            {
                Content = comment,
                UserId = Authentication.CurrentUser.Id
            };

            // The activity type is sent as the verb for the target id.
            return await Api.GetApiClient().Comment(cmnt, targetId, verb);
        }

        /// <summary>
        /// Returns -1 when commenting fails and records the error. Any other value is the server's
        /// result.
        /// </summary>
        public async Task<int> Comment(Guid visitId, string comment, string activityType)
        {
            try
            {
                // The await sits inside the try so that a fault from the asynchronous API call is
                // caught below. Returning the task unawaited would let the fault escape.
                return await CommentOnActivity(visitId, comment, activityType);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return -1;
            }
        }

        public async Task<IEnumerable<Comment>> ActivityComments(string activityType, Guid thingId)
        {
            // The API call takes the id before the type, the reverse of this method's parameters.
            return await Api.GetApiClient().Comments(thingId, activityType, Authentication.CurrentUser.Id);
        }

        public async Task<IEnumerable<User>> ActivityLikes(string activityType, Guid thingId)
        {
            return await Api.GetApiClient().Likes(thingId, activityType, Authentication.CurrentUser.Id);
        }

        public async Task<IEnumerable<Notification>> Notifications()
        {
            return await Api.GetApiClient().Notifications(Authentication.CurrentUser.Id);
        }

        public async Task<bool> ReadNotification(string notificationId)
        {
            // Notifications are identified by a string id, unlike the Guid and int ids used
            // elsewhere here.
            return await Api.GetApiClient().ReadNotification(notificationId, Authentication.CurrentUser.Id);
        }

        public async Task<bool> DeleteComment(int commentId)
        {
            // Comments are deleted by their integer id, while activities and status updates use
            // Guid ids.
            return await Api.GetApiClient().DeleteComment(commentId, Authentication.CurrentUser.Id);
        }

        public async Task<StatusUpdate> AddStatusUpdate(string update)
        {
            return await Api.GetApiClient().AddStatusUpdate(Authentication.CurrentUser.Id, update);
        }

        public async Task<bool> DeleteStatusUpdate(Guid updateId)
        {
            return await Api.GetApiClient().DeleteStatusUpdate(updateId, Authentication.CurrentUser.Id);
        }
    }
}
