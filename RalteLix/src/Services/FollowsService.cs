/*
 * Wraps the API's follow calls for the signed-in user, taking that user's id from
 * Authentication.CurrentUser, so each method that reads it needs someone signed in. Only the list
 * of whom the current user follows goes through Cached, under CacheKeys.Follow.Follows. Following
 * or unfollowing removes that key from Cache before calling the API, so the next Follows call
 * fetches again. Counts and the paged follower and following lists are fetched from the API on
 * every call.
 */
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Microsoft.Extensions.Caching.Memory;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TinyMessenger;

namespace RalteLix.Services
{
    /// <summary>
    /// Who the current user follows, and following or unfollowing others.
    /// </summary>
    public class FollowsService : ServiceBase, IFollowsService
    {
        public FollowsService(INavigationService navigation,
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

        public async Task<List<Friend>> Follows(bool forceRefresh)
        {
            // forceRefresh and the fetch delegate are handed to Cached together with the key, and
            // Cached decides from them whether the API is called.
            return await Cached(CacheKeys.Follow.Follows, forceRefresh, () => Api.GetApiClient().Follows(Authentication.CurrentUser.Id));
        }

        public async Task<int> FollowedByCount(int userId)
        {
            // Not cached: every call is a fresh API request, and it does not need a signed-in
            // user.
            return await Api.GetApiClient().FollowedByCount(userId);
        }

        public async Task<int> FollowingCount(int userId)
        {
            return await Api.GetApiClient().FollowingCount(userId);
        }

        public async Task<bool> FollowUser(int userId)
        {
            // The cache entry is dropped before the API call, so even if the call fails or returns
            // false, the next Follows reads from the API.
            Cache.Remove(CacheKeys.Follow.Follows);
            return await Api.GetApiClient().AddFollow(Authentication.CurrentUser.Id, userId);
        }

        public async Task<bool> UnfollowUser(int userId)
        {
            Cache.Remove(CacheKeys.Follow.Follows);
            return await Api.GetApiClient().RemoveFollow(Authentication.CurrentUser.Id, userId);
        }

        /// <summary>Who follows the user, as the signed-in user sees them.</summary>
        public async Task<List<Friend>> Followers(int userId, int skip, int take)
        {
            // The signed-in user's id goes before the target userId; skip and take page the list,
            // so skip 20, take 20 asks for the second page of twenty.
            return await Api.GetApiClient().Followers(Authentication.CurrentUser.Id, userId, skip, take);
        }

        /// <summary>Whom the user follows, as the signed-in user sees them.</summary>
        public async Task<List<Friend>> Following(int userId, int skip, int take)
        {
            return await Api.GetApiClient().Following(Authentication.CurrentUser.Id, userId, skip, take);
        }
    }
}
