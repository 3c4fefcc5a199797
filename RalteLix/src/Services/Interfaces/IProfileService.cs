/*
 * Declares fetching one user's profile by user id.
 */
using RalteLix.Common.Models.Tx;
using System.Threading.Tasks;

namespace RalteLix.Services.Interfaces
{
    public interface IProfileService
    {
        Task<Profile> UserProfileAsync(int userId);
    }
}
