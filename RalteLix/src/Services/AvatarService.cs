/*
 * Turns avatar ids into image sources, building web addresses under one media host. When the id is
 * null or empty, it falls back to bundled placeholder images instead. Small avatars sit under
 * /avatars/ and large ones under /images/. The placeholder is a blank profile picture, or a camera
 * picture while editing. Uploading hands the raw bytes to the backend client and returns its
 * string result.
 */
using RalteLix.Common.Communication;
using RalteLix.Services.Interfaces;
using Microsoft.Extensions.Caching.Memory;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using TinyMessenger;
using Xamarin.Forms;

namespace RalteLix.Services
{
    public class AvatarService : ServiceBase, IAvatarService
    {
        public AvatarService(INavigationService navigation,
                                IMemoryCache cache,
                                ICacheService offlineCache,
                                IErrorService error,
                                INetworkService network,
                                IAuthenticationService authentication,
                                IApiClientFactory apiClientFactory,
                                ITinyMessengerHub messaging) : base(navigation, cache, offlineCache, error, network, authentication, apiClientFactory, messaging)
        {
            // Paths are appended after a slash, so this value must not end with one.
            BaseAvatarPath = "https://media-storage.example";
        }

        string BaseAvatarPath { get; set; }

        public ImageSource ProfileImage(string avatarid)
        {
            if (!string.IsNullOrEmpty(avatarid))
            {
                // The Uri returned here converts implicitly to an ImageSource through
                // Xamarin.Forms.
                return GetAvatarUri(avatarid);
            }
            else
            {
                // The resource string converts implicitly to an ImageSource, the same way as the
                // Uri branch.
                return "resource://RalteLix.blankprofile.png";
            }
        }

        public ImageSource ProfileImageIfEditing(string avatarid)
        {
            if (!string.IsNullOrEmpty(avatarid))
            {
                return GetAvatarUri(avatarid);
            }
            else
            {
                return "resource://RalteLix.cameraprofile.png";
            }
        }

        public ImageSource LargeProfileImage(string avatarid)
        {
            if (!string.IsNullOrEmpty(avatarid))
            {
                return GetLargeAvatarUri(avatarid);
            }
            else
            {
                return "resource://RalteLix.blankprofile.png";
            }
        }

        /// <summary>
        /// Only the signed-in user's own avatar is shown large; any other userId, or an empty id,
        /// gets the blank placeholder. CurrentUser is read only when avatarid is non-empty, because
        /// &amp;&amp; short-circuits.
        /// </summary>
        public ImageSource BestFallbackProfileImage(string avatarid, int userId)
        {
            if (!string.IsNullOrEmpty(avatarid) && userId == Authentication.CurrentUser.Id)
            {
                 return GetLargeAvatarUri(avatarid);
            }
            else
            {
                return "resource://RalteLix.blankprofile.png";
            }
        }

        /// <summary>
        /// Repeats the empty check and returns null; the public callers check first, so they never
        /// reach that branch. For example, id abc gives the base path followed by /avatars/abc.
        /// </summary>
        private Uri GetAvatarUri(string avatarId)
        {
            if (!string.IsNullOrEmpty(avatarId))
            {
                return new Uri($"{BaseAvatarPath}/avatars/{avatarId}");
            }
            else
            {
                return null;
            }
        }

        private Uri GetLargeAvatarUri(string avatarId)
        {
            if (!string.IsNullOrEmpty(avatarId))
            {
                return new Uri($"{BaseAvatarPath}/images/{avatarId}");
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Ground images and club badges follow the same pattern, under /grounds/ and /badges/.
        /// </summary>
        private Uri GetGroundUri(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                return new Uri($"{BaseAvatarPath}/grounds/{id}");
            }
            else
            {
                return null;
            }
        }

        private Uri GetClubBadgeUri(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                return new Uri($"{BaseAvatarPath}/badges/{id}");
            }
            else
            {
                return null;
            }
        }

        public async Task<string> UploadAvatar(byte[] data)
        {
            return await Api.GetApiClient().UpdateAvatar(data);
        }
    }
}
