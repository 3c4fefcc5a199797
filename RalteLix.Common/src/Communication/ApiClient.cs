/*
 * Turns typed calls into request URLs under one of two prefixes, the general API base or its
 * "auth/" sub-path. Each request then goes through one of three helpers: GetEntity for GET,
 * PostEntity for a JSON POST body and PostFile for a multipart upload. All three send through one
 * static HttpClient, whose default headers (gzip and the AuthCode token) are set by Refresh, first
 * from the session manager in the constructor and later by GetEntity if the header has gone
 * missing. Replies come wrapped in an ApiResponse envelope, and a helper returns Result converted
 * by ConvertToKnownType only when the envelope status is 200. Offline checks, caching,
 * unauthorized handling and exception logging go to injected services, most of which are
 * null-checked and skipped when absent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using RalteLix.Common.Authentication;
using RalteLix.Common.Models.Requests;
using RalteLix.Common.Models.Tx;
using Newtonsoft.Json;
using User = RalteLix.Common.Models.Tx.User;

namespace RalteLix.Common.Communication
{
    public partial class ApiClient
    {
        /// <summary>
        /// One HttpClient is shared by every ApiClient instance, so default headers set by Refresh
        /// on any instance apply to all of them.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();
        /// <summary>
        /// Prefix for every non-auth endpoint. Methods append their path straight onto it, so a
        /// base ending in "api/" plus "feed/timeline" gives "api/feed/timeline".
        /// </summary>
        private string ApiBaseUri;
        /// <summary>
        /// Prefix for the account and login endpoints, built once in the constructor and never
        /// changed afterwards.
        /// </summary>
        private string AuthApiBaseUri ;
        
        //Services
        private ICacheService _cacheService;
        /// <summary>
        /// Used only to report the offline state, but the offline short-circuit in GetEntity and
        /// PostEntity also requires it to be non-null before it fires.
        /// </summary>
        private IErrorService _errorService;
        /// <summary>
        /// Consulted only in GetEntity's catch block, so failures in PostEntity and PostFile are
        /// not logged through it.
        /// </summary>
        private ILogger _exceptionLogger;
        /// <summary>
        /// Queried before every GetEntity and PostEntity request. PostFile never consults it.
        /// </summary>
        private INetworkService _networkService;
        /// <summary>
        /// Notified on HTTP 401 by all three transport helpers, but what each helper does after
        /// notifying it differs.
        /// </summary>
        private IUnauthorizedHandler _unauthorizedHandler;
        /// <summary>
        /// Source of the auth token, read once by the constructor and again by GetEntity whenever
        /// the shared client has lost its AuthCode header.
        /// </summary>
        private ISessionManager _sessionManager;

        /// <summary>
        /// Because the token goes onto the static client, constructing a second ApiClient replaces
        /// the AuthCode header that the first instance was sending.
        /// </summary>
        public ApiClient(string ApiBase, 
                        ILogger exceptionLogger, 
                        ICacheService cacheService,
                        IErrorService errorService,
                        INetworkService networkService,
                        ISessionManager sessionManager,
                        IUnauthorizedHandler unauthorizedHandler)
        {
            // A null base becomes an empty string here, but AuthApiBaseUri below is built from the
            // raw argument, so with null it becomes just "auth/" and every auth Uri is relative,
            // which new Uri(string) rejects.
            ApiBaseUri = ApiBase ?? "";
            // Auth endpoints assume ApiBase ends with a slash; without one, "auth/" is glued
            // straight onto the last path segment.
            AuthApiBaseUri = ApiBase + "auth/";

            //Services
            _cacheService = cacheService;
            _errorService = errorService;
            _exceptionLogger = exceptionLogger;
            _networkService = networkService;
            _unauthorizedHandler = unauthorizedHandler;
            _sessionManager = sessionManager;

            // The token is applied at construction, so sessionManager must not be null here even
            // though GetEntity later guards it with a null-conditional.
            Refresh(sessionManager.AuthToken);
        }
        
      
        /// <summary>
        /// Replaces the AuthCode header on the shared client, so the new token affects all requests
        /// from all instances, including ones already being prepared on other threads.
        /// </summary>
        public void Refresh(string authToken)
        {
            // The Contains check stops a second gzip entry being added each time Refresh runs.
            if (!Client.DefaultRequestHeaders.AcceptEncoding.Contains(new StringWithQualityHeaderValue("gzip")))
            {
                Client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            }
            // Default headers allow several values per name, so the old AuthCode must be removed
            // first or the request would carry both tokens.
            if (Client.DefaultRequestHeaders.Contains("AuthCode"))
            {
                Client.DefaultRequestHeaders.Remove("AuthCode");
            }
            // Add validates the value and throws if the token is null, so callers must pass a
            // non-null token.
            Client.DefaultRequestHeaders.Add("AuthCode", authToken);
        }

        
        /// <summary>
        /// The follow is created through a GET request carrying both user ids. If the offline check
        /// fires, default(bool) comes back, so false may mean either that the server declined or
        /// that no request was sent.
        /// </summary>
        public async Task<bool> AddFollow(int userSourceid, int userTargetid)
        {
            var uri = new Uri(string.Format("{0}follows/add?userSourceId={1}&userTargetId={2}", ApiBaseUri, userSourceid, userTargetid));
            return await GetEntity<bool>(uri).ConfigureAwait(false);
        }

        
        /// <summary>
        /// Mirrors AddFollow against the "follows/Unfollow" path, with the same bool result and the
        /// same false-when-offline behaviour.
        /// </summary>
        public async Task<bool> RemoveFollow(int userSourceid, int userTargetid)
        {
            var uri = new Uri(string.Format("{0}follows/Unfollow?userSourceId={1}&userTargetId={2}", ApiBaseUri, userSourceid, userTargetid));
            return await GetEntity<bool>(uri).ConfigureAwait(false);
        }

        
        /// <summary>
        /// Pages with skip and take. The defaults fetch the first 20 followers, and the next page
        /// is skip=20, take=20. currentUserId and targetUserId are sent separately, so the list is
        /// of targetUserId as seen by userId.
        /// </summary>
        public async Task<List<Friend>> Followers(int userId, int targetUserId, int skip = 0, int take = 20)
        {
            var uri = new Uri(string.Format("{0}follows/enhancedfollowers?currentUserId={1}&targetUserId={2}&skip={3}&take={4}", ApiBaseUri, userId, targetUserId, skip, take));
            return await GetEntity<List<Friend>>(uri).ConfigureAwait(false);
        }

      
        /// <summary>
        /// Same query shape and paging as Followers, against "follows/enhancedfollowing".
        /// </summary>
        public async Task<List<Friend>> Following(int userId, int targetUserId, int skip = 0, int take = 20)
        {
            var uri = new Uri(string.Format("{0}follows/enhancedfollowing?currentUserId={1}&targetUserId={2}&skip={3}&take={4}", ApiBaseUri, userId, targetUserId, skip, take));
            return await GetEntity<List<Friend>>(uri).ConfigureAwait(false);
        }
        /// <summary>
        /// The feedback string is the whole POST body; it is serialized as a JSON string literal,
        /// not wrapped in an object.
        /// </summary>
        public async Task<bool> DeleteAccount(int userId,string feedback)
        {
            // userId travels in the query while feedback forms the JSON body. For example, userId
            // 42 with feedback "bye" posts the body "bye" in quotes to DeleteUser?userId=42.
            var uri = new Uri(string.Format(AuthApiBaseUri + "DeleteUser?userId={0}", userId));
            return await PostEntity<bool>(feedback,uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the whole User object as JSON and returns the User held in the envelope's Result,
        /// not the instance that was passed in.
        /// </summary>
        public async Task<User> UpdateUser(User u)
        {
            // Builds the auth path from ApiBaseUri rather than AuthApiBaseUri, so it differs from
            // the other auth calls when the base was null.
            var uri = new Uri(ApiBaseUri+ "auth/" + "UpdateUser");
            return await PostEntity<User>(u , uri).ConfigureAwait(false);
        }


        /// <summary>
        /// RegisterStepTwo takes these same four values again, plus the received code, the app
        /// version and the platform.
        /// </summary>
        public async Task<AuthenticationResponse> RegisterStepOne(string name, string email, string phoneNumber, string regionCode, bool verifyByEmail)
        {
            // An empty or null phone number is sent as an empty parameter; name, email and
            // regionCode are escaped unguarded, and Uri.EscapeDataString throws on null.
            var phoneNumberEscaped = string.IsNullOrEmpty(phoneNumber) ? "" : Uri.EscapeDataString(phoneNumber);
            // The bool is formatted as "True" or "False", so the server must parse booleans
            // case-insensitively.
            var uri = new Uri(string.Format(AuthApiBaseUri+ "RegisterStepOne?name={0}&email={1}&phoneNumber={2}&regionCode={3}&verifyByEmail={4}", Uri.EscapeDataString(name), Uri.EscapeDataString(email), phoneNumberEscaped, Uri.EscapeDataString(regionCode), verifyByEmail));
            return await GetEntity<AuthenticationResponse>(uri).ConfigureAwait(false);
        }

        public async Task<AuthenticationResponse> RegisterStepTwo(string name, string email, string phoneNumber, string regionCode, string twilioCode, bool verifyByEmail, string appVersion, ClientTypes appPlatform)
        {
            // As in step one, a null or empty phone number produces "phoneNumber=&" in the query
            // rather than an error.
            var phoneNumberEscaped = string.IsNullOrEmpty(phoneNumber) ? "" : Uri.EscapeDataString(phoneNumber);
            // appPlatform is sent as the enum member name and appVersion is not escaped, so a
            // version containing '&' or '#' would split or cut the query.
            var uri = new Uri(string.Format(AuthApiBaseUri+ "RegisterStepTwo?name={0}&email={1}&phoneNumber={2}&regionCode={3}&twilioCode={4}&verifyByEmail={5}&appPlatform={6}&appVersion={7}", Uri.EscapeDataString(name), Uri.EscapeDataString(email), phoneNumberEscaped, Uri.EscapeDataString(regionCode), Uri.EscapeDataString(twilioCode), verifyByEmail, appPlatform, appVersion));
            return await GetEntity<AuthenticationResponse>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Looks the user up under the auth prefix. UserInfo reaches a different endpoint and also
        /// sends the current user's id.
        /// </summary>
        public async Task<User> User(int userId)
        {
            try
            {
                // The userId is concatenated before string.Format runs, so the string holds no
                // placeholders and Format returns it unchanged.
                var uri = new Uri(string.Format(AuthApiBaseUri + "User?userId=" + userId));
                return await GetEntity<User>(uri).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this method; callers see
                // the failure as raised here.
                throw ex;
            }
        }
        /// <summary>
        /// Uri.EscapeDataString throws ArgumentNullException for a null phone number. Because this
        /// happens inside the try, it leaves through the catch and reaches the caller.
        /// </summary>
        public async Task<AuthenticationResponse> LoginStepOne(string phoneNumber)
        {
            try
            {
                var uri = new Uri(AuthApiBaseUri+ "LoginStepOne?phoneNumber=" + Uri.EscapeDataString(phoneNumber));
                return await GetEntity<AuthenticationResponse>(uri).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The number is sent under the query name "telephone" rather than "phoneNumber".
        /// </summary>
        public async Task<AuthenticationResponse> ChangeTelephone(string phoneNumber)
        {
            try
            {
                var uri = new Uri(AuthApiBaseUri + "ChangeTelephone?telephone=" + Uri.EscapeDataString(phoneNumber));
                return await GetEntity<AuthenticationResponse>(uri).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<AuthenticationResponse> LoginByEmail(string emailAddress)
        {
            try
            {
                var uri = new Uri(AuthApiBaseUri + "LoginByEmail?email=" + Uri.EscapeDataString(emailAddress));
                return await GetEntity<AuthenticationResponse>(uri).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The receipt is posted as a JSON body and the envelope's Result is returned as a bool.
        /// </summary>
        public async Task<bool> RegisterPurchase(PurchaseReceipt purchase)
        {
            try
            {
                // ApiBaseUri normally ends with a slash, so this path gives a double slash before
                // "entitlements"; the server must accept that.
                var uri = new Uri(ApiBaseUri + "/entitlements/RegisterPurchase");
                return await PostEntity<bool>(purchase, uri).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Same "/entitlements" prefix form as RegisterPurchase, but this one is a GET with the
        /// user id in the query.
        /// </summary>
        public async Task<bool> RemoveSubscription(int userId)
        {
            try
            {
                var uri = new Uri(string.Format("{0}/entitlements/RemoveSubscription?userId={1}", ApiBaseUri, userId));
                return await GetEntity<bool>(uri).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// VerifyChangeEmail sends this same address together with a code and the user id.
        /// </summary>
        public async Task<AuthenticationResponse> ChangeEmail(string emailAddress)
        {
            try
            {
                var uri = new Uri(AuthApiBaseUri + "ChangeEmail?email=" + Uri.EscapeDataString(emailAddress));
                return await GetEntity<AuthenticationResponse>(uri).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Posts the request object to the auth prefix and returns the AuthenticationResponse from
        /// the envelope.
        /// </summary>
        public async Task<AuthenticationResponse> ChangeHomeLocation(ChangeHomeLocationRequest request)
        {
            try
            {
                var uri = new Uri(AuthApiBaseUri + "ChangeHomeLocation");
                return await PostEntity<AuthenticationResponse>(request, uri).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<AuthenticationResponse> ChangeDistanceType(int userId, DistanceTypeEnum displayDistanceType)
        {
            try
            {
                // The distance type is sent as its integer value, not its name, unlike the
                // ClientTypes values elsewhere.
                var uri = new Uri(string.Format(AuthApiBaseUri + "ChangeDistanceType?userId={0}&displayDistanceType={1}", userId, (int)displayDistanceType));
                return await GetEntity<AuthenticationResponse>(uri).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<AuthenticationResponse> VerifyChangeEmail(int userId, string emailAddress, string code)
        {
            try
            {
                // The code value is not escaped, so it must contain only URL-safe characters.
                var uri = new Uri(string.Format(AuthApiBaseUri + "VerifyChangeEmail?userId={0}&email={1}&code={2}", userId, Uri.EscapeDataString(emailAddress), code));
                return await GetEntity<AuthenticationResponse>(uri).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The name is escaped with EscapeDataString, so "Ann Lee" is sent as "Ann%20Lee".
        /// </summary>
        public async Task<AuthenticationResponse> ChangeName(int userId, string name)
        {
            try
            {
                var uri = new Uri(string.Format(AuthApiBaseUri + "ChangeName?userId={0}&name={1}", userId, Uri.EscapeDataString(name)));
                return await GetEntity<AuthenticationResponse>(uri).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only telephone is escaped here, so a number such as "+44 20" is sent as "%2B44%2020".
        /// </summary>
        public async Task<AuthenticationResponse> VerifyChangeTelephone(int userId, string telephone, string regionCode, string code)
        {
            try
            {
                // regionCode and code are not escaped here, unlike in RegisterStepOne.
                var uri = new Uri(string.Format(AuthApiBaseUri + "VerifyChangeTelephone?userId={0}&telephone={1}&regionCode={2}&code={3}", userId, Uri.EscapeDataString(telephone), regionCode, code));
                return await GetEntity<AuthenticationResponse>(uri).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// appPlatform is written through the enum's ToString, so the server receives the member
        /// name.
        /// </summary>
        public async Task<AuthenticationResponse> LoginVerificationByEmail(string email, string code, ClientTypes appPlatform, string appVersion)
        {
            try
            {
                var uri = new Uri(string.Format(AuthApiBaseUri + "LoginVerificationByEmail?email={0}&code={1}&appPlatform={2}&appVersion={3}", Uri.EscapeDataString(email), Uri.EscapeDataString(code), appPlatform, appVersion));
                return await GetEntity<AuthenticationResponse>(uri).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Both the phone number and the code are escaped. A leading '+' in an international number
        /// becomes %2B rather than being decoded as a space.
        /// </summary>
        public async Task<AuthenticationResponse> LoginStepTwo(string phoneNumber, string twilioCode, ClientTypes appPlatform, string appVersion)
        {
            try
            {
                var uri = new Uri(string.Format(AuthApiBaseUri + "LoginStepTwo?phoneNumber={0}&twilioCode={1}&appPlatform={2}&appVersion={3}", Uri.EscapeDataString(phoneNumber), Uri.EscapeDataString(twilioCode), appPlatform, appVersion));
                return await GetEntity<AuthenticationResponse>(uri).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// updateLocation is formatted by string.Format, so the default sends
        /// "updateLocation=True".
        /// </summary>
        public async Task<bool> JoinClub(int clubId, int userId, bool updateLocation = true)
        {
            var uri = new Uri(string.Format(AuthApiBaseUri+ "JoinClub?clubId={0}&userId={1}&updateLocation={2}", clubId, userId, updateLocation));
            return await GetEntity<bool>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Only the user id is sent, so the server decides which club the user leaves.
        /// </summary>
        public async Task<bool> LeaveClub(int userId)
        {
            var uri = new Uri(string.Format(AuthApiBaseUri + "LeaveClub?userId={0}", userId));
            return await GetEntity<bool>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the created StatusUpdate from the envelope. When the offline check fires, it
        /// returns null and nothing is posted.
        /// </summary>
        public async Task<StatusUpdate> AddStatusUpdate(int userId, string update)
        {
            var uri = new Uri(string.Format(ApiBaseUri+ "feed/addstatusupdate?userId={0}", userId));
            // The update text is posted as a bare JSON string body.
            return await PostEntity<StatusUpdate>(update, uri).ConfigureAwait(false);
        }

        public async Task<bool> SendVerificationEmail(int userId)
        {
            // AuthApiBaseUri already ends with a slash, so this request path contains
            // "auth//SendVerificationEmail".
            var uri = new Uri(string.Format(AuthApiBaseUri + "/SendVerificationEmail?userId={0}", userId));
            return await GetEntity<bool>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Both ids are sent, so the points are those of targetUserId as requested by sourceUserId.
        /// </summary>
        public async Task<List<MapPoint>> GetVisitedGroundsMapPointsByUserId(int targetUserId, int sourceUserId)
        {
            var uri = new Uri(string.Format(ApiBaseUri+ "Mapping/ExtendedVisitedGroundsByUserId?targetUserId={0}&sourceUserId={1}", targetUserId, sourceUserId));
            return await GetEntity<List<MapPoint>>(uri).ConfigureAwait(false);
        }
        /// <summary>
        /// seasonStartYear identifies the season, for example 2023 for a season starting that year.
        /// </summary>
        public async Task<List<MapPoint>> GetVisitedGroundsMapPointsBySeason(int userId, int seasonStartYear)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "Mapping/VisitedGroundsBySeason?userId={0}&seasonStartYear={1}", userId, seasonStartYear));
            return await GetEntity<List<MapPoint>>(uri).ConfigureAwait(false);
        }
        /// <summary>
        /// The userid argument is sent as targetUserId, alongside currentUserId for the viewer.
        /// </summary>
        public async Task<User> UserInfo(int currentUserId, int userid)
        {
            var uri = new Uri(string.Format(ApiBaseUri+ "contacts/GetUserInfo?currentUserId={0}&targetUserId={1}", currentUserId, userid));
            return await GetEntity<User>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches the summary statistics for one user. The response is not cached, because the
        /// one-argument GetEntity passes no expiry.
        /// </summary>
        public async Task<UserSummaryStatistics> UserSummary(int userid)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "statistics/usersummary?userId={0}", userid));
            return await GetEntity<UserSummaryStatistics>(uri).ConfigureAwait(false);
        }

        public async Task<List<AchievementSummary>> UserAchievementsSummary(int userid)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "achievements/userachievementssummary?userId={0}", userid));
            return await GetEntity<List<AchievementSummary>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// The Guid is formatted by its default ToString, the 32-hex-digit form with hyphens.
        /// </summary>
        public async Task<AchievementDetail> UserAchievementDetail(int userid, Guid achievementId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "achievements/userachievementsdetail?userId={0}&achievementId={1}", userid, achievementId));
            return await GetEntity<AchievementDetail>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Pages the timeline with skip and take, 20 items by default. The query key is lowercase
        /// "userid".
        /// </summary>
        public async Task<List<FeedItem>> Feed(int userid, int skip = 0, int take = 20)
        {
            var uri = new Uri(string.Format(ApiBaseUri+ "feed/timeline?userid={0}&skip={1}&take={2}", userid, skip, take));
            return await GetEntity<List<FeedItem>>(uri).ConfigureAwait(false);
        }

        public async Task<List<EnhancedFeedItem>> EnhancedFeed(int userid, int skip = 0, int take = 20)
        {
            // Ads are always requested for the enhanced timeline; there is no parameter to turn
            // them off.
            var uri = new Uri(string.Format(ApiBaseUri + "feed/enhancedtimeline?userid={0}&skip={1}&take={2}&includeAds=true", userid, skip, take));
            return await GetEntity<List<EnhancedFeedItem>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// The like is registered through a GET. The Guid identifies the item and activityType
        /// tells the server what kind of item it is.
        /// </summary>
        public async Task<bool> Like(Guid thingId, string activityType, int userid)
        {
            // activityType is not escaped and must stay URL-safe.
            var uri = new Uri(string.Format(ApiBaseUri+ "feed/like?thingId={0}&activityType={1}&userid={2}", thingId, activityType, userid));
            return await GetEntity<bool>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the Comment as JSON, with the target Guid and verb in the query, and returns the
        /// int held in the envelope.
        /// </summary>
        public async Task<int> Comment(Comment c, Guid targetId, string verb)
        {
            var uri = new Uri(string.Format(ApiBaseUri+ "feed/comment?targetId={0}&verb={1}", targetId, verb));
            return await PostEntity<int>(c, uri).ConfigureAwait(false);
        }
        

        /// <summary>
        /// Deletion happens through a GET request, and the bool reports the server's answer.
        /// </summary>
        public async Task<bool> DeleteComment(int commentId, int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri+ "feed/deletecomment?commentId={0}&userId={1}", commentId, userId));
            return await GetEntity<bool>(uri).ConfigureAwait(false);
        }
        /// <summary>
        /// Same pattern as DeleteComment, keyed by the status update's Guid.
        /// </summary>
        public async Task<bool> DeleteStatusUpdate(Guid updateId, int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "feed/deletestatusupdate?updateId={0}&userId={1}", updateId, userId));
            return await GetEntity<bool>(uri).ConfigureAwait(false);
        }

       
        /// <summary>
        /// Deserializes into List&lt;Comment&gt; and returns it typed as IEnumerable, so callers
        /// get a List underneath. The query puts activityType first, but the names match the
        /// arguments.
        /// </summary>
        public async Task<IEnumerable<Comment>> Comments(Guid thingId, string activityType, int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "feed/comments?activityType={0}&thingId={1}&userId={2}", activityType, thingId, userId));
            return await GetEntity<List<Comment>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Same query as Comments against "feed/likes", returning the users who liked the item.
        /// </summary>
        public async Task<IEnumerable<User>> Likes(Guid thingId, string activityType, int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "feed/likes?activityType={0}&thingId={1}&userId={2}", activityType, thingId, userId));
            return await GetEntity<List<User>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the notification list. UnseenNotifications gives only a count.
        /// </summary>
        public async Task<IEnumerable<Notification>> Notifications(int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "feed/notifications?userId={0}", userId));
            return await GetEntity<List<Notification>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Gallery for a Review, keyed by its Guid. The other gallery calls key by ground id, match
        /// Guid, or user and season end year.
        /// </summary>
        public async Task<IEnumerable<Photo>> GalleryForReview(Guid reviewId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "reviews/gallery?reviewId={0}", reviewId));
            return await GetEntity<List<Photo>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Ground galleries are keyed by an int id, whereas review and match galleries use Guids.
        /// </summary>
        public async Task<IEnumerable<Photo>> GalleryForGround(int groundId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "grounds/gallery?groundId={0}", groundId));
            return await GetEntity<List<Photo>>(uri).ConfigureAwait(false);
        }

        public async Task<IEnumerable<Photo>> GalleryForMatch(Guid matchId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "matches/gallery?matchId={0}", matchId));
            return await GetEntity<List<Photo>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// endYear selects the season by the year it ends, while other season calls such as
        /// ReviewsBySeason take the start year.
        /// </summary>
        public async Task<IEnumerable<Photo>> GalleryForSeason(int userId, int endYear)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "season/gallery?userId={0}&endYear={1}", userId, endYear));
            return await GetEntity<List<Photo>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns full Ground objects for the user's bookmarks. AddFavourite and RemoveFavourite
        /// change that same set.
        /// </summary>
        public async Task<IEnumerable<Ground>> Favourites(int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "grounds/bookmarked?userId={0}", userId));
            return await GetEntity<List<Ground>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts a Bookmark and returns its Guid. When the offline check fires, Guid.Empty comes
        /// back and nothing is saved.
        /// </summary>
        public async Task<Guid> AddFavourite(Bookmark bookmark)
        {
            var uri = new Uri(ApiBaseUri + "bookmarks/add");
            return await PostEntity<Guid>(bookmark, uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Removes a bookmark by ground and user rather than by the Guid that AddFavourite
        /// returned.
        /// </summary>
        public async Task<bool> RemoveFavourite(int groundId, int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "bookmarks/remove?groundId={0}&userId={1}", groundId, userId));
            return await GetEntity<bool>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns a count. When the offline check fires it returns 0, the same value as having no
        /// unseen notifications.
        /// </summary>
        public async Task<int> UnseenNotifications(int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "feed/unseennotifications?userId={0}", userId));
            return await GetEntity<int>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// notificationId is inserted unescaped into the query.
        /// </summary>
        public async Task<bool> ReadNotification(string notificationId, int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "feed/readnotification?notificationId={0}&userId={1}", notificationId, userId));
            return await GetEntity<bool>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Pages with a page number and page size rather than skip and take.
        /// </summary>
        public async Task<IEnumerable<Club>> Clubs(int pageNum, int pageSize)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "clubs/page?pageNum={0}&pageSize={1}", pageNum, pageSize));
            return await GetEntity<List<Club>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// string.Format without arguments returns the text unchanged. GetAllClubsByRegions
        /// requests the same route spelled "AllByRegion" and returns a List.
        /// </summary>
        public async Task<IEnumerable<Region>> ClubsAllByRegion()
        {
            var uri = new Uri(string.Format(ApiBaseUri + "clubs/allbyregion"));
            return await GetEntity<List<Region>>(uri).ConfigureAwait(false);
        }

        public async Task<IEnumerable<Club>> ClubsByCompetition(int competitionId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "clubs/clubsbycompetition?competitionId={0}", competitionId));
            return await GetEntity<List<Club>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// WebUtility.UrlEncode returns null for a null filter and string.Format writes null as
        /// empty, so a null filter is sent as "searchFilter=".
        /// </summary>
        public async Task<IEnumerable<Club>> ClubSearch(string searchFilter, int skip, int take)
        {
            // searchFilter is URL-encoded, as in SearchGrounds and ContactSearch.
            var uri = new Uri(string.Format(ApiBaseUri + "clubs/search?searchFilter={0}&skip={1}&take={2}", WebUtility.UrlEncode(searchFilter), skip, take));
            return await GetEntity<IEnumerable<Club>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// max is passed to the server as the result limit, and no limit is applied on this side.
        /// </summary>
        public async Task<IEnumerable<GroundBasic>> SearchGrounds(string filter, int max)
        {
            // WebUtility.UrlEncode turns spaces into '+', which the server must decode as spaces.
            var uri = new Uri(string.Format(ApiBaseUri + "grounds/searchbasic?filter={0}&max={1}", WebUtility.UrlEncode(filter), max ));
            return await GetEntity<List<GroundBasic>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches every ground in its basic form in one unpaged request.
        /// </summary>
        public async Task<IEnumerable<GroundBasic>> AllGroundsBasic()
        {
            var uri = new Uri(string.Format(ApiBaseUri + "grounds/allbasic"));
            return await GetEntity<List<GroundBasic>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Pages grounds with pageNum and pageSize, like Clubs.
        /// </summary>
        public async Task<IEnumerable<Ground>> Grounds(int pageNum, int pageSize)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "grounds/page?pageNum={0}&pageSize={1}", pageNum, pageSize));
            return await GetEntity<List<Ground>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Four Ground overloads hit the same endpoint with different query keys. Ground(5, 7)
        /// binds here and sends 7 as userId, so reaching competitionId requires the four-argument
        /// form with both bools.
        /// </summary>
        public async Task<Ground> Ground(int groundId, int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "grounds/ground?groundId={0}&userId={1}", groundId, userId));
            return await GetEntity<Ground>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends competitionId in addition to the flags; the parameter order in the query differs
        /// from the argument order but the names match.
        /// </summary>
        public async Task<Ground> Ground(int groundId, int competitionId, bool includeStatistics, bool includeCompetition)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "grounds/ground?groundId={0}&includeStatistics={1}&competitionId={2}&includeCompetition={3}", groundId, includeStatistics, competitionId, includeCompetition));
            return await GetEntity<Ground>(uri).ConfigureAwait(false);
        }
        /// <summary>
        /// Sends the two flags without any user or competition id.
        /// </summary>
        public async Task<Ground> Ground(int groundId, bool includeStatistics, bool includeCompetition)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "grounds/ground?groundId={0}&includeStatistics={1}&includeCompetition={2}", groundId, includeStatistics, includeCompetition));
            return await GetEntity<Ground>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends only groundId, leaving every optional query value to the server's defaults.
        /// </summary>
        public async Task<Ground> Ground(int groundId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "grounds/ground?groundId={0}", groundId));
            return await GetEntity<Ground>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends both ids to "groundwithclub", while GroundByClubId finds the ground from the club
        /// id alone.
        /// </summary>
        public async Task<Ground> GroundWithClub(int groundId, int clubId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "grounds/groundwithclub?groundId={0}&clubId={1}", groundId, clubId));
            return await GetEntity<Ground>(uri).ConfigureAwait(false);
         }

        public async Task<Ground> GroundByClubId(int clubId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "grounds/groundbyclubid?clubId={0}", clubId));
            return await GetEntity<Ground>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the ground as JSON and returns the int from the envelope, which is 0 when the
        /// offline check fires.
        /// </summary>
        public async Task<int> UpdateGround(Ground ground)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "grounds/update"));
            return await PostEntity<int>(ground, uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Same body and result shape as UpdateGround, posted to "grounds/add".
        /// </summary>
        public async Task<int> AddGround(Ground ground)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "grounds/add"));
            return await PostEntity<int>(ground, uri).ConfigureAwait(false);
        }

        /// <summary>
        /// The club id is sent under the query name "id".
        /// </summary>
        public async Task<Club> Club(int clubId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "clubs/club?id={0}", clubId));
            return await GetEntity<Club>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// The multipart part is named "file". The returned Photo comes from the envelope's Result
        /// via PostFile.
        /// </summary>
        public async Task<Photo> UploadAndResizeGroundImage(byte[] rawData, string extension)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "image/uploadandresizegroundimage"));
            // The upload file name is "ground" plus the extension, so extension should include its
            // leading dot, for example ".jpg" gives "ground.jpg".
            return await PostFile<Photo>(rawData,"file","ground" + extension,uri).ConfigureAwait(false);

        }
        /// <summary>
        /// Encoding leaves invariant-formatted numbers unchanged, because '-' and '.' need no
        /// escaping. A longitude of -0.1276 is sent as "-0.1276".
        /// </summary>
        public async Task<IEnumerable<Club>> ClubsNearby(double latitude, double longitude, int skip, int take)
        {
            // Coordinates are formatted with the invariant culture, so 51.5 is always sent
            // as "51.5".
            var uri = new Uri(string.Format(ApiBaseUri + "clubs/clubsnearby?latitude={0}&longitude={1}&skip={2}&take={3}", WebUtility.UrlEncode(latitude.ToString(CultureInfo.InvariantCulture)), WebUtility.UrlEncode(longitude.ToString(CultureInfo.InvariantCulture)), skip,take));
            return await GetEntity<IEnumerable<Club>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the club as JSON and returns the int from the envelope.
        /// </summary>
        public async Task<int> UpdateClub(Club club)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "clubs/update"));
            return await PostEntity<int>(club, uri).ConfigureAwait(false);  
        }

        /// <summary>
        /// Same as UpdateClub but posted to "clubs/add".
        /// </summary>
        public async Task<int> AddClub(Club club)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "clubs/add"));
            return await PostEntity<int>(club, uri).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Lives under the Ranking route and sends the user as userSourceId.
        /// </summary>
        public async Task<List<Friend>> Follows(int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "Ranking/enhancedfollows?userSourceId={0}",userId));
            return await GetEntity<List<Friend>>(uri).ConfigureAwait(false);
        }
        /// <summary>
        /// Posts entity as JSON and unwraps the ApiResponse envelope; the result is only returned
        /// when the envelope's own StatusCode is 200, regardless of the HTTP status.
        /// </summary>
        public async Task<T> PostEntity<T>(object entity, Uri endpoint)
        {
            // Every exception from the steps below passes through the catch at the end of this
            // method and is rethrown there without logging.
            try
            {
                // Offline, the post is dropped and default(T) is returned, so callers get false,
                // 0, Guid.Empty or null rather than an exception. If no error service is set, the
                // check is skipped and the request is attempted anyway.
                if (_networkService != null && ! _networkService.IsInternetAvailable() && _errorService != null)
                {
                    // The message goes to the error service before returning, so the user is told
                    // even though the caller only sees default(T).
                    _errorService.RaiseError("No available internet connection");
                    return default(T);
                }

                // A null entity serializes to the JSON text "null".
                var c = new StringContent(JsonConvert.SerializeObject(entity), Encoding.UTF8, "application/json");

                // Only the shared client's default headers carry the token. Unlike GetEntity, this
                // method does not restore a missing AuthCode header before posting.
                using (var response = await Client.PostAsync(endpoint, c).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // Disposing the content here is harmless since the response using block
                        // would dispose it too.
                        using (HttpContent i = response.Content)
                        {
                            // The whole body is read into a string first. GetEntity streams the
                            // body instead.
                            ApiResponse x = JsonConvert.DeserializeObject<ApiResponse>(await i.ReadAsStringAsync().ConfigureAwait(false));
                            // A null body would make x null and this access throw
                            // NullReferenceException instead of the API error below.
                            if (x.StatusCode == 200)
                            {
                                // The object from ConvertToKnownType is cast to T, so a mismatched
                                // runtime type throws InvalidCastException here.
                                return (T) ConvertToKnownType<T>(x.Result);
                            }
                            else
                            {
                                // The message carries the envelope's code and text. For example,
                                // an envelope with StatusCode 404 gives "API returned response 404
                                // and message : " followed by ErrorMessage.
                                var exception = new Exception($"API returned response {x.StatusCode} and message : {x.ErrorMessage}");
                                throw exception;
                            }
                        }
                    }
                    else
                    {
                        // Unlike GetEntity, a 401 here still throws after the handler runs, so
                        // posting callers must handle the exception.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // Without a handler, a 401 goes straight to the generic exception
                            // below.
                            if (_unauthorizedHandler != null)
                            {
                                // This await has no ConfigureAwait(false), so the continuation may
                                // resume on the captured context.
                                await _unauthorizedHandler.RaiseUserUnauthorized();
                            }
                        }

                        // Interpolating the enum prints its name, so a 500 reply gives "API
                        // returned InternalServerError".
                        var exception = new Exception($"API returned {response.StatusCode}");
                        throw exception;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Gets an entity from the Api service
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="cache">Cache data for two days.</param>
        public async Task<T> GetEntity<T>(Uri endpoint, bool cache = false)
        {
            // The cache flag maps to a fixed two-day expiry; false means the response is not
            // stored at all.
            if (cache)
            {
                // A true cache flag fixes the expiry at two days. A caller cannot choose another
                // length through this overload.
                return await GetEntity<T>(endpoint, TimeSpan.FromDays(2)).ConfigureAwait(false);
            }
            // null cannot convert to bool, so this call binds to the TimeSpan? overload.
            // One-argument calls elsewhere bind to the bool overload through its default value.
            return await GetEntity<T>(endpoint, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Disposing the reader also disposes the passed stream, so the caller must not use it
        /// afterwards.
        /// </summary>
        public static T DeserializeFromStream<T>(Stream stream)
        {
            // A serializer made with new JsonSerializer() does not pick up
            // JsonConvert.DefaultSettings, while PostEntity's JsonConvert.DeserializeObject does.
            // Any global settings therefore affect POST replies but not GET replies.
            var serializer = new JsonSerializer();

            using (var sr = new StreamReader(stream))
            using (var jsonTextReader = new JsonTextReader(sr))
            {
                // Reading straight from the stream avoids building the whole body as one string
                // first.
                return serializer.Deserialize<T>(jsonTextReader);
            }
        }

        /// <summary>
        /// Gets an entity from the Api service
        /// </summary>
        public async Task<T> GetEntity<T>(Uri endpoint, TimeSpan? expiry)
        {
            try
            {
                // Offline handling needs both a network service and an error service; if either is
                // missing the request goes out and fails on its own.
                if (_networkService != null && !_networkService.IsInternetAvailable() && _errorService !=null)
                {
                    // The error is raised before the cache is checked, so the user is told about
                    // being offline even when cached data is returned.
                    _errorService.RaiseError("No available internet connection");

                    // Only unexpired cache entries are served; the cache key is the full endpoint
                    // string, query included, so any parameter change misses the cache.
                    if (_cacheService != null && !_cacheService.IsExpired(endpoint.ToString()))
                    {
                        // The cached object comes back typed as T. Cache entries are written only
                        // by the successful online path below.
                        return _cacheService.Get<T>(endpoint.ToString());
                    }

                    // Offline with no usable cache gives default(T) instead of an exception.
                    return default (T);
                }


                // Restores the header only when it is absent; an existing but stale token is left
                // in place.
                if (!Client.DefaultRequestHeaders.Contains("AuthCode"))
                {
                    // An empty or null token is not applied, so the request goes out without
                    // AuthCode.
                    if (!string.IsNullOrEmpty(_sessionManager?.AuthToken))
                    {
                        Refresh(_sessionManager.AuthToken);
                    }
                }


                // Disposing the response at the end of this block also releases its content and
                // stream.
                using (var response = await Client.GetAsync(endpoint).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        using (var content = response.Content)
                        {
                            // The stream is handed to the pool thread and closed by
                            // DeserializeFromStream when it finishes.
                            var stream = await content.ReadAsStreamAsync().ConfigureAwait(false);

                            // Deserialization runs on the thread pool so a large body does not
                            // block the caller's thread.
                            var apiResponse = await Task.Run(() =>
                            {
                                return DeserializeFromStream<ApiResponse>(stream);

                            }).ConfigureAwait(false);

                            // A null or empty body yields a null apiResponse and this line throws
                            // NullReferenceException, which the catch logs and rethrows.
                            if (apiResponse.StatusCode == 200)
                            {
                                // Converted through ConvertToKnownType and cast to T. An
                                // incompatible runtime type throws InvalidCastException, which the
                                // catch logs.
                                var model = (T)ConvertToKnownType<T>(apiResponse.Result);

                                // Only successful results are cached; GetEntity calls without the
                                // cache flag pass null expiry and write nothing.
                                if (_cacheService != null && expiry != null)
                                {
                                    // The key is the full endpoint string. With the cache flag
                                    // set, the entry stays valid for two days, so an identical URL
                                    // within that time can be served from cache while offline.
                                    _cacheService.Add(endpoint.ToString(), model, expiry.Value);

                                }

                                // The same object that was stored in the cache is returned.
                                return model;

                            }
                            else
                            {
                                // The server's error message travels as the inner exception's
                                // message.
                                throw new Exception($"Api returned non 200 response for endpoint : {endpoint}.",new Exception(apiResponse?.ErrorMessage));
                            }
                        }
                    }
                    else
                    {
                        // Only 401 is handled specially. Every other non-success code becomes the
                        // generic exception further down.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            if (_unauthorizedHandler != null)
                            {
                                // With a handler, an unauthorized GET returns default(T) after
                                // notifying it, so callers cannot tell a 401 from an empty result.
                                await _unauthorizedHandler.RaiseUserUnauthorized().ConfigureAwait(false);
                                return default (T);
                            }
                            else
                            {
                                // Without a handler, the 401 surfaces as this exception and is
                                // logged by the catch.
                                throw new Exception("User is unathorized and no UnauthorizedHandler has been provided");
                            }
                        }
                        else
                        {
                            // The code prints as its enum name, so a 404 gives "Code = NotFound"
                            // after the endpoint.
                            throw new Exception($"Unexpected response code for endpoint: {endpoint}. Code = {response?.StatusCode}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every GetEntity failure is logged with its endpoint before being rethrown,
                // including the exceptions thrown above in this method.
                if (_exceptionLogger != null)
                {
                    // The endpoint is the only context logged with the exception.
                    var parameters = new Dictionary<string, string>
                    {
                        {"endpoint", endpoint?.ToString()}
                    };

                    // Logging is awaited before the rethrow. If LogException itself throws, that
                    // exception replaces the original one.
                    await _exceptionLogger.LogException(ex,parameters).ConfigureAwait(false);
                }

                throw ex;
            }
        }

        /// <summary>
        /// Pages competitions with pageNum and pageSize.
        /// </summary>
        public async Task<IEnumerable<Competition>> Competitions(int pageNum, int pageSize)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "competitions/page?pageNum={0}&pageSize={1}", pageNum, pageSize));
            return await GetEntity<List<Competition>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the competitions belonging to one region id.
        /// </summary>
        public async Task<IEnumerable<Competition>> CompetitionsByRegion(int regionId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "competitions/competitionsbyregion?regionId={0}", regionId));
            return await GetEntity<List<Competition>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// The competition id is sent under the query name "id". CompetitionWithGrounds uses the
        /// same key on its own route.
        /// </summary>
        public async Task<Competition> Competition(int competitionId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "competitions/competition?id={0}", competitionId));
            return await GetEntity<Competition>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the competition as JSON and returns the int from the envelope.
        /// </summary>
        public async Task<int> UpdateCompetition(Competition competition)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "competitions/update"));
            return await PostEntity<int>(competition, uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Same as UpdateCompetition but posted to "competitions/add".
        /// </summary>
        public async Task<int> AddCompetition(Competition competition)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "competitions/add"));
            return await PostEntity<int>(competition, uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Pages regions with pageNum and pageSize.
        /// </summary>
        public async Task<IEnumerable<Region>> Regions(int pageNum, int pageSize)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "regions/page?pageNum={0}&pageSize={1}", pageNum, pageSize));
            return await GetEntity<List<Region>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches regions together with their competitions in one unpaged call.
        /// </summary>
        public async Task<IEnumerable<Region>> RegionsWithCompetitions()
        {
            var uri = new Uri(string.Format(ApiBaseUri + "regions/regionswithcompetitions"));
            return await GetEntity<List<Region>>(uri).ConfigureAwait(false);
        }

        public async Task<Competition> CompetitionWithGrounds(int compId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "competitions/withgrounds?id={0}", compId));
            return await GetEntity<Competition>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// The region id is sent under the query name "id".
        /// </summary>
        public async Task<Region> Region(int regionId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "regions/region?id={0}", regionId));
            return await GetEntity<Region>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts a new region and returns the int from the envelope.
        /// </summary>
        public async Task<int> AddRegion(Region region)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "regions/add"));
            return await PostEntity<int>(region, uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Same as AddRegion but posted to "regions/update".
        /// </summary>
        public async Task<int> UpdateRegion(Region region)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "regions/update"));
            return await PostEntity<int>(region, uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends both the club and the user, unlike ClubRankingSummary, which takes only the club.
        /// </summary>
        public async Task<RankedView> RankingView(int clubId, int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "Ranking/Summary?clubId={0}&userId={1}", clubId, userId));
            return await GetEntity<RankedView>(uri).ConfigureAwait(false);

        }

        /// <summary>
        /// Returns the complete ranking as Friend entries for one club.
        /// </summary>
        public async Task<IEnumerable<Friend>> ClubRankingFull(int clubId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "Ranking/Full?clubId={0}", clubId));
            return await GetEntity<IEnumerable<Friend>>(uri).ConfigureAwait(false);
        }

        public async Task<RankedView> ClubRankingSummary(int clubId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "Ranking/CubSummary?clubId={0}", clubId));
            // The route segment is spelled "CubSummary"; it must match the server route as
            // written.
            return await GetEntity<RankedView>(uri).ConfigureAwait(false);
        }


        /// <summary>
        /// Takes no arguments and fetches the summary statistics in one request.
        /// </summary>
        public async Task<SummaryStatistics> SummaryStatistics()
        {
            var uri = new Uri(string.Format(ApiBaseUri + "statistics/summary"));
            return await GetEntity<SummaryStatistics>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// FollowingCount calls the same route family with the same userSourceId key. Only the
        /// action name differs.
        /// </summary>
        public async Task<int> FollowedByCount(int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "Follows/FollowedByCount?userSourceId={0}", userId));
            return await GetEntity<int>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Pages all users with skip and take, and has no default values.
        /// </summary>
        public async Task<IEnumerable<User>> Users(int skip, int take)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "contacts/users?skip={0}&take={1}", skip, take));
            return await GetEntity<IEnumerable<User>>(uri).ConfigureAwait(false);
        }

        public async Task<int> FollowingCount(int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "Follows/FollowingCount?userSourceId={0}", userId));
            return await GetEntity<int>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts a compact visit record and returns the created Guid, or Guid.Empty when the
        /// offline check fires.
        /// </summary>
        public async Task<Guid> AddUserVisit(VisitCompact v)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "visits/add"));
            return await PostEntity<Guid>(v, uri).ConfigureAwait(false);
        }
        /// <summary>
        /// Posts a full VisitInstance to a different route from AddUserVisit. UpdateVisitInstance
        /// posts the same type to update it.
        /// </summary>
        public async Task<Guid> AddVisitInstance(VisitInstance  v)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "visits/addvisitinstance"));
            return await PostEntity<Guid>(v, uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the Review and returns its new Guid from the envelope.
        /// </summary>
        public async Task<Guid> AddReview(Review r)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "reviews/add"));
            return await PostEntity<Guid>(r, uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns an ItemsSummary wrapper rather than a bare list, paged 20 at a time by default.
        /// </summary>
        public async Task<ItemsSummary<Review>> ReviewsByGround(int groundId, int skip = 0, int take = 20)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "reviews/reviewsbyground?groundId={0}&skip={1}&take={2}", groundId, skip, take));
            return await GetEntity<ItemsSummary<Review>>(uri).ConfigureAwait(false);
        }

        public async Task<ItemsSummary<Review>> ReviewsByUser(int userId, int skip = 0, int take = 20)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "reviews/reviewsbyuser?userId={0}&skip={1}&take={2}", userId, skip, take));
            return await GetEntity<ItemsSummary<Review>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds the season start year to the user filter and uses the same paging defaults as the
        /// other listings.
        /// </summary>
        public async Task<ItemsSummary<Review>> ReviewsBySeason(int userId, int seasonStartYear, int skip = 0, int take = 20)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "reviews/byseason?userId={0}&seasonStartYear={1}&skip={2}&take={3}", userId, seasonStartYear, skip, take));
            return await GetEntity<ItemsSummary<Review>>(uri).ConfigureAwait(false);
        }

        public async Task<ItemsSummary<Review>> Reviews(int skip = 0, int take = 20)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "reviews/all?skip={0}&take={1}", skip, take));
            return await GetEntity<ItemsSummary<Review>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches one Review by its Guid.
        /// </summary>
        public async Task<Review> Review(Guid reviewId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "reviews/review?reviewId={0}", reviewId));
            return await GetEntity<Review>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns a Guid, as AddReview does, rather than the int used by the other update calls.
        /// </summary>
        public async Task<Guid> UpdateReview(Review r)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "reviews/update"));
            return await PostEntity<Guid>(r, uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletion goes through a GET with the Review's Guid and the user's id.
        /// </summary>
        public async Task<bool> DeleteReview(Guid reviewId, int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "reviews/delete?reviewId={0}&userId={1}", reviewId, userId));
            return await GetEntity<bool>(uri).ConfigureAwait(false);
        }

        public async Task<Guid> UpdateVisitInstance(VisitInstance v)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "visits/updatevisitinstance"));
            return await PostEntity<Guid>(v, uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends both userId and targetUserId, so the visits are those of the target user as seen
        /// by userId.
        /// </summary>
        public async Task<List<VisitInstance>> VisitInstancesByGround(int groundId, int userId, int targetUserId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "visits/visitinstancesbyground?groundId={0}&userId={1}&targetUserId={2}", groundId, userId, targetUserId));
            return await GetEntity<List<VisitInstance>>(uri).ConfigureAwait(false);
        }

        public async Task<List<VisitInstance>> VisitInstances(int userId, int targetUserId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "visits/visitinstances?userId={0}&targetUserId={1}", userId, targetUserId));
            return await GetEntity<List<VisitInstance>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// filterByClub is true by default and is sent as "True".
        /// </summary>
        public async Task<List<VisitInstance>> MatchesBySeason(int userId, int seasonStartYear, bool filterByClub =true)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "matches/byseason?userId={0}&seasonStartYear={1}&filterByClub={2}", userId, seasonStartYear, filterByClub));
            return await GetEntity<List<VisitInstance>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// The query order differs from the argument order, but each value goes under its matching
        /// name.
        /// </summary>
        public async Task<VisitInstance> VisitInstance(int userId, int targetUserId, Guid visitInstanceId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "visits/visitinstance?userId={0}&visitInstanceId={1}&targetUserId={2}", userId, visitInstanceId,  targetUserId));
            return await GetEntity<VisitInstance>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletion goes through a GET, with the bool from the envelope.
        /// </summary>
        public async Task<bool> DeleteVisitInstance(int userId, Guid visitInstanceId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "visits/deletevisitinstance?userId={0}&visitInstanceId={1}", userId, visitInstanceId));
            return await GetEntity<bool>(uri).ConfigureAwait(false);
        }

        public async Task<bool> RemoveUserVisit(Guid visitId, int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "visits/remove?visitId={0}&userId={1}", visitId, userId));
            return await GetEntity<bool>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// The contact strings are serialized as a JSON array body, such as ["a","b"], with the
        /// user id in the query.
        /// </summary>
        public async Task<List<Friend>> CheckActiveFriends(List<string> contacts, int userid)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "contacts/enhancedactivecontacts?userid={0}",userid));
            return await PostEntity<List<Friend>>(contacts, uri).ConfigureAwait(false);
        }

        /// <summary>
        /// The filter is encoded with WebUtility.UrlEncode, so spaces become '+', as in
        /// SearchGrounds.
        /// </summary>
        public async Task<List<Friend>> ContactSearch(int userid, string filter, int skip = 0, int take = 20)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "contacts/enhancedsearch?userid={0}&filter={1}&skip={2}&take={3}", userid, WebUtility.UrlEncode(filter), skip, take));
            return await GetEntity<List<Friend>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches the user's complete data export as one object in a single GET.
        /// </summary>
        public async Task<UserDataExport> ExportComplete(int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "export/complete?userId={0}", userId));
            return await GetEntity<UserDataExport>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the bytes as a single octet-stream part in a multipart form. Unlike the other
        /// calls, there is no offline check and no try block.
        /// </summary>
        public async Task<T> PostFile<T>(byte[] data, string name, string FileName, Uri endpoint)
        {
            // ByteArrayContent throws ArgumentNullException for null data, before any request is
            // made.
            var byteArray = new ByteArrayContent(data);
            // The part is labelled as raw octet-stream whatever the actual file format is.
            byteArray.Headers.ContentType = MediaTypeHeaderValue.Parse("application/octet-stream");
            // name and FileName set the form field name and the file name the server sees, for
            // example "file" and "avatar.jpg".
            byteArray.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name=name, FileName=FileName };

            // A fixed boundary is used; the request breaks if the file bytes happen to contain
            // this exact sequence.
            var form = new MultipartFormDataContent("---8d0f01e6b3b5dafaaadaad");

            // The form holds exactly one part, the file itself.
            form.Add(byteArray);

            // The post goes out with the shared client's default headers, AuthCode included, and
            // PostFile does not restore a missing token first.
            using (var response = await Client.PostAsync(endpoint, form).ConfigureAwait(false))
            {
                if (response.IsSuccessStatusCode)
                {
                    // The body is read as a string and parsed as the ApiResponse envelope.
                    ApiResponse x = JsonConvert.DeserializeObject<ApiResponse>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    // When the envelope status is not 200, control falls through to the bare
                    // exception at the end.
                    if (x.StatusCode == 200)
                    {
                        // Converted and cast to T as in PostEntity, so a mismatched runtime type
                        // throws InvalidCastException.
                        return (T)ConvertToKnownType<T>(x.Result);
                    }
                }
                else
                {
                    // Any non-success code other than 401 goes straight to the final exception.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                         if (_unauthorizedHandler != null)
                        {
                            // The handler is awaited before the exception below is thrown.
                            await _unauthorizedHandler.RaiseUserUnauthorized().ConfigureAwait(false);
                        }
                    }
                } 
            }
            // Reached for any failure, including 401 after the handler has run, with no message to
            // tell the cases apart.
            throw new Exception();
        }

        /// <summary>
        /// Returns the string held in the envelope's Result.
        /// </summary>
        public async Task<string> UpdateAvatar(byte[] rawData)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "image/updateavatar"));
            // The avatar part is always named "avatar.jpg" whatever the actual image format.
            return await PostFile<string>(rawData, "file", "avatar.jpg", uri).ConfigureAwait(false);
        }

        public async Task<string> UploadImage(byte[] rawData, string location, string extension)
        {
            // location is concatenated unescaped, while extension is URL-encoded.
            var uri = new Uri(string.Format(ApiBaseUri + "image/upload?location=" + location + "&extension=" + WebUtility.UrlEncode(extension) + "" ));
            // The part's file name is "badge" plus the extension, so ".png" gives "badge.png".
            return await PostFile<string>(rawData, "file", "badge" + extension, uri).ConfigureAwait(false);
        }


        public async Task<List<VisitSummary>> UserVisits(int userid)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "visits/all?userid={0}", userid));
            // Passing false explicitly means visits are never cached.
            return await GetEntity<List<VisitSummary>>(uri,false).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches the visits in mappable form without caching, like UserVisits.
        /// </summary>
        public async Task<List<VisitMappable>> UserMappableVisits(int userid)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "visits/mappable?userid={0}", userid));
            return await GetEntity<List<VisitMappable>>(uri).ConfigureAwait(false);
        }
        /// <summary>
        /// Returns an int version. When the offline check fires it returns 0.
        /// </summary>
        public async Task<int> GetCurrentVersion()
        {
            var uri = new Uri(string.Format(ApiBaseUri + "app/GetCurrentVersion"));
            return await GetEntity<int>(uri).ConfigureAwait(false);
        }


        /// <summary>
        /// Same data as ClubsAllByRegion, requested with a different route casing and returned as a
        /// List.
        /// </summary>
        public async Task<List<Region>> GetAllClubsByRegions()
        {
            var uri = new Uri(string.Format(ApiBaseUri + "clubs/AllByRegion"));
            return await GetEntity<List<Region>>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes no arguments and returns every user region in one call.
        /// </summary>
        public async Task<List<UserRegion>> GetUserRegions()
        {
            var uri = new Uri(string.Format(ApiBaseUri + "app/alluserregions"));
            return await GetEntity<List<UserRegion>>(uri).ConfigureAwait(false);
        }

        public async Task<Profile> GetUserProfile(int targetUserId, int currentUserId)
        {
            // The target user id is part of the path, not the query.
            var uri = new Uri(string.Format(ApiBaseUri + "profile/{0}?currentUserId={1}", targetUserId, currentUserId));
            return await GetEntity<Profile>(uri).ConfigureAwait(false);
        }


        /// <summary>
        /// The SearchQuery travels as the JSON body, and only maxResults goes in the query.
        /// </summary>
        public async Task<ItemsSummary<Ground>> GetSearchResults(SearchQuery query, int maxResults)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "search/search?maxResults={0}", maxResults));
            return await PostEntity<ItemsSummary<Ground>>(query, uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Defaults to 30 results per page, where the other paged calls default to 20.
        /// </summary>
        public async Task<ItemsSummary<Ground>> GetPagedSearchResults(SearchQuery query, int skip = 0, int take = 30)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "search/searchpaged?skip={0}&take={1}", skip, take));
            return await PostEntity<ItemsSummary<Ground>>(query, uri).ConfigureAwait(false);
        }

        /// <summary>
        /// The season is given by both its start and end years, for one target user as seen by the
        /// source user.
        /// </summary>
        public async Task<SeasonStats> SeasonSummary(int sourceUserId, int targetUserId, int startYear, int endYear)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "statistics/seasonsummary?sourceUserId={0}&targetUserId={1}&startYear={2}&endYear={3}", sourceUserId, targetUserId, startYear, endYear));
            return await GetEntity<SeasonStats>(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Lists the seasons the server reports for the user.
        /// </summary>
        public async Task<IEnumerable<Season>> AvailableSeasons(int userId)
        {
            var uri = new Uri(string.Format(ApiBaseUri + "statistics/availableseasons?userId={0}", userId));
            return await GetEntity<IEnumerable<Season>>(uri).ConfigureAwait(false);
        }
    }
}
