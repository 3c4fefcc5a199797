/*
 * Declares the follow operations: the list of whom the current user follows, counts in both
 * directions, following and unfollowing by user id, and paged follower and following lists.
 */
using RalteLix.Common.Models.Tx;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalteLix.Services.Interfaces
{
    public interface IFollowsService
    {
        Task<List<Friend>> Follows(bool forceRefresh);

        Task<int> FollowedByCount(int userId);

        Task<int> FollowingCount(int userId);

        Task<bool> FollowUser(int userId);

        Task<bool> UnfollowUser(int userId);

        Task<List<Friend>> Followers(int userId, int skip, int take);

        Task<List<Friend>> Following(int userId, int skip, int take);
    }
}
