/*
 * Lists, adds and removes favourite grounds through the API, always acting for
 * Authentication.CurrentUser.
 */
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Caching.Memory;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TinyMessenger;

namespace RalteLix.Services
{
    public class FavouritesService : ServiceBase, IFavouritesService
    {
        public FavouritesService(INavigationService navigation,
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

        public async Task<List<Ground>> GetFavourites()
        {
            return (await this.Api.GetApiClient().Favourites(this.Authentication.CurrentUser.Id)).ToList();
        }

        public async Task<Bookmark> AddFavourite(int groundId)
        {
            // The bookmark is stamped on the client with the current user and the UTC time. The id
            // the API returns is written back, so the caller gets the saved record.
            Bookmark b = new Bookmark
            {
                CreatedById = this.Authentication.CurrentUser.Id,
                CreatedUtc = DateTime.UtcNow,
                GroundId = groundId
            };

            b.Id = await this.Api.GetApiClient().AddFavourite(b);
            return b;
        }

        public async Task<bool> RemoveFavourite(int groundId)
        {
            // Removal is keyed by ground id plus user id, not by bookmark id, and the API's
            // boolean result is returned as is.
            return await Api.GetApiClient().RemoveFavourite(groundId, Authentication.CurrentUser.Id);
        }
    }
}
