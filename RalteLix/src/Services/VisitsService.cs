/*
 * Handles the current user's visit list and match instances through the API, and keeps an
 * in-memory batch of ground ticks and unticks. Visits is read through Cached under
 * CacheKeys.Visit.Visits. Add, Remove and AddVisitsInstance remove that key after their API call,
 * so the next read fetches again. BatchAdd and BatchRemove only change the two pending
 * dictionaries and publish a Batch-scoped RefreshVisitsMessage. BatchCommit sends the batch,
 * empties it, refetches the list and publishes an All-scoped message. The batch lives in this
 * instance, so everything holding the same service object shares it.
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
using RalteLix.Messages;

namespace RalteLix.Services
{
    /// <summary>
    /// The current user's visits. Ground ticks are held in a batch until they are committed.
    /// </summary>
    public class VisitsService : ServiceBase, IVisitsService
    {
        /// <summary>
        /// A key is in at most one of the two dictionaries, because BatchAdd and BatchRemove each
        /// cancel the opposite entry instead of adding a second one.
        /// </summary>
        private readonly Dictionary<int, VisitCompact> pendingAdditions = new Dictionary<int, VisitCompact>();
        private readonly Dictionary<int, VisitCompact> pendingRemovals = new Dictionary<int, VisitCompact>();

        public VisitsService(INavigationService navigation,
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

        /// <summary>
        /// Kept in the memory cache under CacheKeys.Visit.Visits until forced or changed.
        /// </summary>
        public async Task<List<VisitSummary>> Visits(bool forceRefresh)
        {
            // A null reply from the API becomes an empty list, so a fresh fetch never hands null
            // to callers.
            return await Cached(CacheKeys.Visit.Visits, forceRefresh, async () => await Api.GetApiClient().UserVisits(Authentication.CurrentUser.Id) ?? new List<VisitSummary>());
        }

        public async Task<Guid> Add(VisitCompact visit)
        {
            // Sets UserId on the caller's own object, so the visit that was passed in is changed.
            visit.UserId = Authentication.CurrentUser.Id;
            var id = await Api.GetApiClient().AddUserVisit(visit);
            // The key is removed only after the call, so if AddUserVisit throws, the cached list
            // is left as it was.
            Cache.Remove(CacheKeys.Visit.Visits);
            return id;
        }

        public async Task<bool> Remove(VisitCompact visit)
        {
            var removed = await Api.GetApiClient().RemoveUserVisit(visit.Id, Authentication.CurrentUser.Id);
            // The cached list is invalidated whether the API reports true or false.
            Cache.Remove(CacheKeys.Visit.Visits);
            return removed;
        }

        public async Task<Photo> UploadVisitInstanceImage(byte[] data)
        {
            // The same .jpg upload that ReviewsService uses for review images.
            return await Api.GetApiClient().UploadAndResizeGroundImage(data, ".jpg");
        }

        public async Task<Guid> AddVisitsInstance(VisitInstance visitInstance)
        {
            var id = await Api.GetApiClient().AddVisitInstance(visitInstance);
            // Adding an instance changes the visit list, so the cached list is dropped;
            // UpdateVisitInstance and DeleteVisitInstance leave it in place.
            Cache.Remove(CacheKeys.Visit.Visits);
            return id;
        }

        public async Task<Guid> UpdateVisitInstance(VisitInstance visitInstance)
        {
            return await Api.GetApiClient().UpdateVisitInstance(visitInstance);
        }

        public async Task<VisitInstance> VisitsInstance(int userId, Guid visitInstanceId)
        {
            // The signed-in user's id goes first, then the owner userId, so another user's match
            // can be read as the viewer.
            return await Api.GetApiClient().VisitInstance(Authentication.CurrentUser.Id, userId, visitInstanceId);
        }

        public async Task<List<VisitInstance>> VisitsInstancesByGround(int userId, int groundId)
        {
            return await Api.GetApiClient().VisitInstancesByGround(groundId, Authentication.CurrentUser.Id, userId);
        }

        public async Task<List<VisitInstance>> VisitsInstances(int userId)
        {
            return await Api.GetApiClient().VisitInstances(Authentication.CurrentUser.Id, userId);
        }

        public async Task<List<VisitInstance>> MatchesBySeason(int userId, int seasonStartYear, bool filterByClub)
        {
            // Unlike the other instance reads, this one does not send the signed-in user's id.
            return await Api.GetApiClient().MatchesBySeason(userId, seasonStartYear, filterByClub);
        }

        public async Task<bool> DeleteVisitInstance(Guid visitInstanceId)
        {
            return await Api.GetApiClient().DeleteVisitInstance(Authentication.CurrentUser.Id, visitInstanceId);
        }

        public async Task<IEnumerable<Photo>> GalleryForMatch(Guid matchId)
        {
            return await Api.GetApiClient().GalleryForMatch(matchId);
        }

        public async Task<RankedView> RankingView()
        {
            var user = Authentication.CurrentUser;
            // A user with no club sends club id 0.
            return await Api.GetApiClient().RankingView(user.Club?.Id ?? 0, user.Id);
        }

        /// <summary>
        /// Ticking a ground whose removal is pending cancels the removal.
        /// </summary>
        public void BatchAdd(VisitCompact visit)
        {
            // The visit's hash code is the key, so two visits with equal hashes replace each other
            // in the batch.
            var key = visit.GetHashCode();
            // Trace: unticking ground 7 puts key 7 in pendingRemovals, and ticking it again
            // removes that entry and adds nothing, so the batch is clean again. Ticking 7 with
            // nothing pending stores it in pendingAdditions, and a repeated tick just replaces it.
            if (!pendingRemovals.Remove(key))
            {
                pendingAdditions[key] = visit;
            }

            // Published on every call, even when the tick only cancelled a pending removal, so
            // views showing the batch refresh either way.
            Messaging.Publish(new RefreshVisitsMessage { Scope = RefreshVisitsScope.Batch });
        }

        /// <summary>
        /// Unticking a ground whose addition is pending cancels the addition.
        /// </summary>
        public void BatchRemove(VisitCompact visit)
        {
            var key = visit.GetHashCode();
            if (!pendingAdditions.Remove(key))
            {
                // Stores the visit itself, so BatchCommit later uses its Id for RemoveUserVisit.
                pendingRemovals[key] = visit;
            }

            Messaging.Publish(new RefreshVisitsMessage { Scope = RefreshVisitsScope.Batch });
        }

        public Dictionary<int, VisitCompact> GetPendingAdditions()
        {
            // Returns the live dictionary, not a copy, so changes a caller makes alter the batch
            // itself.
            return pendingAdditions;
        }

        public Dictionary<int, VisitCompact> GetPendingRemovals()
        {
            return pendingRemovals;
        }

        public bool IsDirty()
        {
            return pendingAdditions.Count > 0 || pendingRemovals.Count > 0;
        }

        public async Task BatchCommit()
        {
            var api = Api.GetApiClient();
            var userId = Authentication.CurrentUser.Id;

            // ToList takes a snapshot first, so the loop runs over a fixed list even if the
            // dictionary changes while a call is awaited.
            foreach (var visit in pendingAdditions.Values.ToList())
            {
                visit.UserId = userId;
                await api.AddUserVisit(visit);
            }

            // Removals are sent only after every addition has gone.
            foreach (var visit in pendingRemovals.Values.ToList())
            {
                await api.RemoveUserVisit(visit.Id, userId);
            }

            // Reached only after every call has completed; if one throws, both dictionaries keep
            // all their entries, including those already sent.
            BatchClear();
            // Forces a fresh read of the visit list before the All-scoped message goes out.
            await Visits(true);
            Messaging.Publish(new RefreshVisitsMessage { Scope = RefreshVisitsScope.All });
        }

        public void BatchClear()
        {
            // Publishes no message, unlike BatchAdd and BatchRemove.
            pendingAdditions.Clear();
            pendingRemovals.Clear();
        }
    }
}
