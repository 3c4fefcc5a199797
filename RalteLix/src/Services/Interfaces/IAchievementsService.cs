/*
 * Declares reads of a user's achievement summaries and of one achievement's detail, chosen by its
 * Guid.
 */
using RalteLix.Common.Models.Tx;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalteLix.Services.Interfaces
{
    public interface IAchievementsService
    {
        Task<List<AchievementSummary>> AchievementsSummary(int userId);

        Task<AchievementDetail> AchievementDetail(int userId, Guid achievementId);
    }
}
