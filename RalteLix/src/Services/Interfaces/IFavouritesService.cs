/*
 * Declares listing favourite grounds, and adding or removing one by ground id.
 */
using RalteLix.Common.Models.Tx;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalteLix.Services.Interfaces
{
    public interface IFavouritesService
    {
        Task<List<Ground>> GetFavourites();

        Task<Bookmark> AddFavourite(int groundId);

        Task<bool> RemoveFavourite(int groundId);
    }
}
