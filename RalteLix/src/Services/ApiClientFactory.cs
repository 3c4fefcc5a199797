/*
 * Hands out one shared ApiClient and rebuilds it whenever the session's auth token differs from
 * the token the current client was built with. The services given to the constructor go to every
 * new client. Callers should call GetApiClient each time rather than keep the result, so that
 * after a token change they use a client built for the new session.
 */
using RalteLix.Common.Communication;
using RalteLix.Services.Interfaces;
using Microsoft.Extensions.Caching.Memory;

namespace RalteLix.Services
{
    public class ApiClientFactory : IApiClientFactory
    {
        /// <summary>
        /// Token the cached Client was built under; it starts empty, so a first call with a real
        /// token builds a client.
        /// </summary>
        private string _currentAuthKey = string.Empty;
        private ICacheService OfflineCache = null;
        private ISessionManager SessionManager = null;
        private IErrorService Error = null;
        private IUnauthorizedHandler UnauthorizedHandler;
        private INetworkService Network = null;
        private ILogger Logger = null;

        public ApiClientFactory(IMemoryCache cache, ICacheService offlineCache, IErrorService error, INetworkService network, ISessionManager sessionManager, IUnauthorizedHandler unauthorizedHandler, ILogger logger)
        {
            SessionManager = sessionManager;
            Logger = logger;
            Error = error;
            Network = network;
            OfflineCache = offlineCache;
            UnauthorizedHandler = unauthorizedHandler;
        }

        private ApiClient Client;

        /// <summary>
        /// The backend's base URL; the RALTELIX_API_BASE environment variable points it elsewhere.
        /// </summary>
        private static string ApiBase => System.Environment.GetEnvironmentVariable("RALTELIX_API_BASE") ?? "https://service-api.example/api/";

        public ApiClient GetApiClient()
        {
            // The token comparison replaces the client after sign-in or sign-out, and the null
            // check covers a first call made while the token still equals the empty starting
            // value.
            if (_currentAuthKey != SessionManager.AuthToken || Client == null)
            {
                // ApiBase reads the environment variable at each rebuild, so a changed value only
                // takes effect when the client is next rebuilt.
                Client = new ApiClient(ApiBase, Logger, OfflineCache, Error, Network, SessionManager, UnauthorizedHandler);

                _currentAuthKey = SessionManager.AuthToken;
            }

            return Client;
        }
    }
}
