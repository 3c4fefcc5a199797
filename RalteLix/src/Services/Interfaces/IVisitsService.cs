/*
 * Declares the current user's visits and match instances. It covers direct add and remove, image
 * upload, per-ground and per-season lists, ranking, and a pending batch of ticks that can be
 * inspected, committed or dropped.
 */
using RalteLix.Common.Models.Tx;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalteLix.Services.Interfaces
{
    public interface IVisitsService
    {
        Task<List<VisitSummary>> Visits(bool forceRefresh);

        Task<Guid> Add(VisitCompact visit);

        Task<bool> Remove(VisitCompact visit);

        Task<Photo> UploadVisitInstanceImage(byte[] data);

        Task<Guid> AddVisitsInstance(VisitInstance visitInstance);

        Task<Guid> UpdateVisitInstance(VisitInstance visitInstance);

        Task<VisitInstance> VisitsInstance(int userId, Guid visitInstanceId);

        Task<List<VisitInstance>> VisitsInstancesByGround(int userId, int groundId);

        Task<List<VisitInstance>> VisitsInstances(int userId);

        Task<List<VisitInstance>> MatchesBySeason(int userId, int seasonStartYear, bool filterByClub);

        Task<bool> DeleteVisitInstance(Guid visitInstanceId);

        Task<IEnumerable<Photo>> GalleryForMatch(Guid matchId);

        Task<RankedView> RankingView();

        /// <summary>
        /// Ticks and unticks are held in a batch, keyed by the visit hash (its ground id), until
        /// BatchCommit saves them or BatchClear drops them.
        /// </summary>
        void BatchAdd(VisitCompact visit);

        void BatchRemove(VisitCompact visit);

        Dictionary<int, VisitCompact> GetPendingAdditions();

        Dictionary<int, VisitCompact> GetPendingRemovals();

        /// <summary>
        /// True while either pending set holds an entry, which tells callers that a commit is still
        /// outstanding.
        /// </summary>
        bool IsDirty();

        /// <summary>
        /// Sends every pending change and then empties the batch.
        /// </summary>
        Task BatchCommit();

        /// <summary>
        /// Empties the batch without sending anything.
        /// </summary>
        void BatchClear();
    }
}
