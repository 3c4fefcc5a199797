/*
 * Fetches one user's profile from the API on every call, with no caching. It sends the target user
 * id together with the signed-in user's id, so a signed-in user is needed. The shared dependencies
 * are taken only to pass them up to ServiceBase; this class itself uses just Api and
 * Authentication.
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
    /// A user's profile as the current user sees it.
    /// </summary>
    public class ProfileService : ServiceBase, IProfileService
    {
        public ProfileService(INavigationService navigation,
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

        public async Task<Profile> UserProfileAsync(int userId)
        {
            return await Api.GetApiClient().GetUserProfile(userId, Authentication.CurrentUser.Id);
        }
    }
}
