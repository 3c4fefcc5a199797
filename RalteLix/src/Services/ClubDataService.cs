/*
 * Passes club, ground, region and competition queries through to the API client, mostly unchanged,
 * and returns its results. Nothing is cached here: each method asks Api for a client at call time
 * and makes one request. Some calls add fixed paging or result limits (nearby clubs, regions and
 * the two simple searches), while SearchAdvanced leaves paging to the caller. Only the
 * single-argument Ground overload reads the signed-in user.
 */
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Microsoft.Extensions.Caching.Memory;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TinyMessenger;
using Xamarin.Essentials;

namespace RalteLix.Services
{
    public class ClubDataService : ServiceBase, IClubDataService
    {
        private readonly IVisitsService VisitsSvc;

        public ClubDataService(INavigationService navigation,
                                IMemoryCache cache,
                                ICacheService offlineCache,
                                IErrorService error,
                                INetworkService network,
                                IAuthenticationService authentication,
                                IApiClientFactory apiClientFactory,
                                ITinyMessengerHub messaging,
                                IVisitsService visitsSvc) : base(navigation, cache, offlineCache, error, network, authentication, apiClientFactory, messaging)
        {
            VisitsSvc = visitsSvc;
        }

        public async Task<IEnumerable<Region>> AllRegions()
        {
            return await Api.GetApiClient().GetAllClubsByRegions();
        }

        /// <summary>
        /// Reads the current user's id, so a user must be signed in.
        /// </summary>
        public async Task<Ground> Ground(int groundId)
        {
            return await Api.GetApiClient().Ground(groundId, Authentication.CurrentUser.Id);
        }

        /// <summary>
        /// Unlike Ground(groundId), this overload sends a club id instead of the current user's id,
        /// so it works without a signed-in user.
        /// </summary>
        public async Task<Ground> Ground(int groundId, int clubId)
        {
            return await Api.GetApiClient().GroundWithClub(groundId, clubId);
        }

        public async Task<Ground> CurrentGround(int clubId)
        {
            // Looks the ground up from the club alone, with no ground id.
            return await Api.GetApiClient().GroundByClubId(clubId);
        }

        public async Task<IEnumerable<Photo>> GalleryForGround(int groundId)
        {
            return await Api.GetApiClient().GalleryForGround(groundId);
        }

        public async Task<IEnumerable<Competition>> Leagues(int regionId)
        {
            return await Api.GetApiClient().CompetitionsByRegion(regionId);
        }

        public async Task<IEnumerable<Club>> Clubs(int competitionId)
        {
            return await Api.GetApiClient().ClubsByCompetition(competitionId);
        }

        /// <summary>
        /// A null location returns an empty list without calling the API.
        /// </summary>
        public async Task<IEnumerable<Club>> ClubsNearby(Location location)
        {
            // The type pattern is false for null, which is how a missing location takes the
            // empty-list branch.
            if (location is Location)
            {
                // The 0 and 20 are passed as paging values, so at most 20 clubs come back.
                return await Api.GetApiClient().ClubsNearby(location.Latitude, location.Longitude, 0, 20);
            }

            return new List<Club>();
        }

        public async Task<IEnumerable<Region>> Regions()
        {
            // Both paging values are fixed, so this call cannot fetch regions beyond what a single
            // request with 1 and 100 returns.
            return await Api.GetApiClient().Regions(1, 100);
        }

        public async Task<IEnumerable<Club>> Search(string searchFilter)
        {
            // Returns at most 10 matches.
            return await Api.GetApiClient().ClubSearch(searchFilter, 0, 10);
        }

        /// <summary>
        /// Paging is left to the caller through skip and take.
        /// </summary>
        public async Task<ItemsSummary<Ground>> SearchAdvanced(string searchFilter, int skip, int take)
        {
            // Only the phrase is set; every other field of the query keeps its default.
            var query = new SearchQuery();
            query.Phrase = searchFilter;
            return await Api.GetApiClient().GetPagedSearchResults(query, skip, take);
        }

        public async Task<IEnumerable<GroundBasic>> SearchGrounds(string searchFilter)
        {
            // Results are capped at 10.
            return await Api.GetApiClient().SearchGrounds(searchFilter, 10);
        }

        /// <summary>
        /// Every call goes to the API; the full ground list is not kept between calls.
        /// </summary>
        public async Task<IEnumerable<GroundBasic>> AllGroundsBasic()
        {
            return await Api.GetApiClient().AllGroundsBasic();
        }
    }
}
