/*
 * Forwards achievement queries for a given user to the API. Each call fetches a client from
 * Api.GetApiClient() and returns that client's task without awaiting it, so results and exceptions
 * reach the caller only when it awaits. The constructor only passes its dependencies on to
 * ServiceBase, and no caching or network check happens here.
 */
using Microsoft.Extensions.Caching.Memory;
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TinyMessenger;

namespace RalteLix.Services
{
    public class AchievementsService : ServiceBase, IAchievementsService
    {
        public AchievementsService(INavigationService navigation,
           IMemoryCache cache,
           ICacheService offlineCache,
           IErrorService error,
           INetworkService network,
           IAuthenticationService authentication,
           IApiClientFactory apiClientFactory,
           ITinyMessengerHub messaging) : base(navigation, cache, offlineCache, error, network, authentication, apiClientFactory, messaging)
        {
        }

        public Task<List<AchievementSummary>> AchievementsSummary(int userId)
        {
            return Api.GetApiClient().UserAchievementsSummary(userId);
        }

        public Task<AchievementDetail> AchievementDetail(int userId, Guid achievementId)
        {
            return Api.GetApiClient().UserAchievementDetail(userId, achievementId);
        }
    }
}
