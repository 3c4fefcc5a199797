using RalteLix.Common.Communication;
using RalteLix.Services.Interfaces;
using Microsoft.Extensions.Caching.Memory;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using TinyMessenger;

namespace RalteLix.Services
{
    /// <summary>
    /// What every API-backed service shares: the API client factory, the signed-in user and the
    /// message hub.
    /// </summary>
    public abstract class ServiceBase
    {
        protected INavigationService Navigation;
        protected IMemoryCache Cache;
        protected ICacheService OfflineCache;
        protected IErrorService Error;
        protected INetworkService Network;
        protected IAuthenticationService Authentication;
        protected IApiClientFactory Api;
        protected ITinyMessengerHub Messaging;

        protected ServiceBase(INavigationService navigation,
            IMemoryCache cache,
            ICacheService offlineCache,
            IErrorService error,
            INetworkService network,
            IAuthenticationService authentication,
            IApiClientFactory apiClientFactory,
            ITinyMessengerHub messaging)
        {
            Navigation = navigation;
            Cache = cache;
            OfflineCache = offlineCache;
            Error = error;
            Network = network;
            Authentication = authentication;
            Api = apiClientFactory;
            Messaging = messaging;
        }

        /// <summary>
        /// The value kept in the memory cache under key; when forced or absent, fetch fills it
        /// again.
        /// </summary>
        protected async Task<T> Cached<T>(string key, bool forceRefresh, Func<Task<T>> fetch)
        {
            if (!forceRefresh && Cache.TryGetValue(key, out T value))
            {
                return value;
            }

            value = await fetch();
            Cache.Set(key, value);
            return value;
        }
    }
}
