/*
 * Returns the UserRegion list straight from the API each time it is asked, with no caching or
 * filtering. Its constructor only passes the shared dependencies up to ServiceBase. UserRegions
 * uses only the API factory, so it does not need a signed-in user, unlike most of the other
 * services.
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
    /// The countries a user can register a telephone number in.
    /// </summary>
    public class UserRegionService : ServiceBase, IUserRegionService
    {
        public UserRegionService(INavigationService navigation,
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

        public async Task<List<UserRegion>> UserRegions()
        {
            return await Api.GetApiClient().GetUserRegions();
        }
    }
}
