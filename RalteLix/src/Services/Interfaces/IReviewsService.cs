/*
 * Declares ground reviews: image upload, adding, updating, reading and deleting by Guid, a
 * review's gallery, and paged lists by ground, by user or by season start year.
 */
using RalteLix.Common.Models.Tx;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalteLix.Services.Interfaces
{
    public interface IReviewsService
    {
        Task<Photo> UploadImage(byte[] data);

        Task<Guid> AddReview(Review review);

        Task<Guid> UpdateReview(Review review);

        Task<Review> Review(Guid reviewId);

        Task<bool> Delete(Guid reviewId);

        Task<IEnumerable<Photo>> GalleryForReview(Guid reviewId);

        /// <summary>
        /// skip and take choose the page, and the result is an ItemsSummary rather than a bare
        /// list.
        /// </summary>
        Task<ItemsSummary<Review>> ReviewsByGround(int groundId, int skip, int take);

        Task<ItemsSummary<Review>> ReviewsByUser(int userId, int skip, int take);

        Task<ItemsSummary<Review>> ReviewsBySeason(int seasonStartYear, int skip, int take);
    }
}
