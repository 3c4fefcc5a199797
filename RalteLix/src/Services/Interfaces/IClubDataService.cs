/*
 * Declares reads of regions, competitions, clubs and grounds. These include lookups by id, lists
 * per region or per competition, clubs near a Xamarin.Essentials Location, and searches by text.
 */
using RalteLix.Common.Models.Tx;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace RalteLix.Services.Interfaces
{
    public interface IClubDataService
    {
        Task<IEnumerable<Region>> AllRegions();

        Task<Ground> Ground(int groundId);

        /// <summary>
        /// An overload that takes a club id as well as the ground id.
        /// </summary>
        Task<Ground> Ground(int groundId, int clubId);

        Task<Ground> CurrentGround(int clubId);

        Task<IEnumerable<Photo>> GalleryForGround(int groundId);

        Task<IEnumerable<Competition>> Leagues(int regionId);

        Task<IEnumerable<Club>> Clubs(int competitionId);

        Task<IEnumerable<Club>> ClubsNearby(Location location);

        Task<IEnumerable<Region>> Regions();

        Task<IEnumerable<Club>> Search(string searchFilter);

        /// <summary>
        /// The paged form of the search: skip and take choose the page, and the result is an
        /// ItemsSummary rather than a bare list.
        /// </summary>
        Task<ItemsSummary<Ground>> SearchAdvanced(string searchFilter, int skip, int take);

        Task<IEnumerable<GroundBasic>> SearchGrounds(string searchFilter);

        Task<IEnumerable<GroundBasic>> AllGroundsBasic();
    }
}
