/*
 * Forwards review operations to a fresh ApiClient on each call, with no caching, so every read
 * goes to the server. The calls that act for the signed-in user add Authentication.CurrentUser.Id,
 * which must be set: deleting a review and listing the season's reviews. AddReview and
 * UpdateReview send the Review object exactly as they receive it. The constructor only passes the
 * shared dependencies up to ServiceBase.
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

namespace RalteLix.Services
{
    /// <summary>
    /// Ground reviews and their photos.
    /// </summary>
    public class ReviewsService : ServiceBase, IReviewsService
    {
        public ReviewsService(INavigationService navigation,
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

        public async Task<Photo> UploadImage(byte[] data)
        {
            // The extension is always .jpg whatever the bytes hold; VisitsService uploads visit
            // images through this same API call.
            return await Api.GetApiClient().UploadAndResizeGroundImage(data, ".jpg");
        }

        public async Task<Guid> AddReview(Review review)
        {
            // Returns the Guid the API gives back for the new review.
            return await Api.GetApiClient().AddReview(review);
        }

        public async Task<Guid> UpdateReview(Review review)
        {
            return await Api.GetApiClient().UpdateReview(review);
        }

        public async Task<Review> Review(Guid reviewId)
        {
            return await Api.GetApiClient().Review(reviewId);
        }

        public async Task<bool> Delete(Guid reviewId)
        {
            // Sends the signed-in user's id along with the review id.
            return await Api.GetApiClient().DeleteReview(reviewId, Authentication.CurrentUser.Id);
        }

        public async Task<IEnumerable<Photo>> GalleryForReview(Guid reviewId)
        {
            return await Api.GetApiClient().GalleryForReview(reviewId);
        }

        public async Task<ItemsSummary<Review>> ReviewsByGround(int groundId, int skip, int take)
        {
            // Paged: skip 0, take 10 asks for the first ten reviews, and skip 10, take 10 for the
            // next ten.
            return await Api.GetApiClient().ReviewsByGround(groundId, skip, take);
        }

        public async Task<ItemsSummary<Review>> ReviewsByUser(int userId, int skip, int take)
        {
            return await Api.GetApiClient().ReviewsByUser(userId, skip, take);
        }

        /// <summary>
        /// The current user's reviews of the season that starts in seasonStartYear.
        /// </summary>
        public async Task<ItemsSummary<Review>> ReviewsBySeason(int seasonStartYear, int skip, int take)
        {
            // Unlike ReviewsByUser, the user here is always the signed-in one, and seasonStartYear
            // picks the season.
            return await Api.GetApiClient().ReviewsBySeason(Authentication.CurrentUser.Id, seasonStartYear, skip, take);
        }
    }
}
