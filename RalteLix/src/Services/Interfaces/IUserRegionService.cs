/*
 * Declares fetching the list of user regions in a single call.
 */
using RalteLix.Common.Models.Tx;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalteLix.Services.Interfaces
{
    public interface IUserRegionService
    {
        Task<List<UserRegion>> UserRegions();
    }
}
