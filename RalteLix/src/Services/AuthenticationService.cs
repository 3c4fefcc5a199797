/*
 * Keeps the signed-in session: the constructor restores it from stored user details plus the
 * session token, the verification methods set it, and LogOut clears it. Sign-in, registration and
 * contact changes take two calls: a first call (Login, LoginByEmail, Register, ChangeTelephone,
 * ChangeEmail) only returns the server's response, and a matching second call with the
 * authorisation code changes local state. On success the user from the response becomes
 * CurrentUser and SaveUser then sends it back and stores the server's copy. Phone numbers always
 * pass through SanitizedNumber before reaching the API, and most methods read CurrentUser.Id, so
 * they need a signed-in user.
 */
using RalteLix.Services.Interfaces;
using RalteLix.Common.Authentication;
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Requests;
using RalteLix.Common.Models.Tx;
using Microsoft.Extensions.Caching.Memory;
using PhoneNumbers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalteLix.Services
{
    /// <summary>
    /// Holds the signed-in user in memory and in preferences, and attaches the session token after
    /// each successful verification.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        private IMemoryCache Cache;
        private AuthStorageService OfflineCache;
        private ISessionManager SessionManager;
        private IApiClientFactory ApiFactory;
        /// <summary>
        /// One parser instance, taken from the library's GetInstance, serves every SanitizedNumber
        /// call.
        /// </summary>
        private PhoneNumberUtil phoneNumberUtil = PhoneNumberUtil.GetInstance();
        private ICacheService ContentCache;

        private const string _userKey = "CurrentUser";

        public AuthenticationService(IMemoryCache shortTermCache, ICacheService contentCache, AuthStorageService offlineCache, IErrorService errorService, INetworkService networkService, ISessionManager sessionManager, IApiClientFactory apiFactory)
        {
            Cache = shortTermCache;
            OfflineCache = offlineCache;
            SessionManager = sessionManager;
            ApiFactory = apiFactory;

            ContentCache = contentCache;

            // A stored user alone does not restore the session: without a non-empty token the
            // service starts signed out with CurrentUser left null.
            var _currentUser = offlineCache.GetUserDetails();

            // Let's see if we should have a user

            if (_currentUser is User && !string.IsNullOrEmpty(sessionManager.AuthToken))
            {
                CurrentUser = _currentUser;

                IsAuthenticated = true;
            }
            else
            {
                IsAuthenticated = false;
            }
        }

        /// <summary>
        /// Becomes true only through the constructor's restore or a verification that returned a
        /// token; LogOut sets it back to false.
        /// </summary>
        public bool IsAuthenticated { get; private set; }

        public User CurrentUser { get; private set; }

        /// <summary>
        /// Clears memory state, stored preferences and the content cache. Only the keys listed in
        /// CacheKeys are evicted from the memory cache, so any new cached key must be added there.
        /// </summary>
        public void LogOut()
        {
            CurrentUser = null;

            IsAuthenticated = false;

            OfflineCache.Clear();

            ContentCache.EmptyAll();

            var keys = CacheKeys.AsIEnumerable();

            foreach (string key in keys)
            {
				Cache.Remove(key);  
            }         
        }

        /// <summary>
        /// Normalises the phone number before sending. The server's reply then replaces the local
        /// user and is written to preferences.
        /// </summary>
        public async Task<bool> SaveUser()
        {
            if (CurrentUser != null)
            {
                // If the user has no number or no region code, SanitizedNumber returns null and
                // the user is sent with a null number.
                CurrentUser.TelephoneNumber = SanitizedNumber(CurrentUser.TelephoneNumber, CurrentUser.RegionCode);
                var user = await UpdateUser(CurrentUser);
                // The object the server returns becomes CurrentUser, replacing the one that was
                // sent, so later reads see the server's values.
                CurrentUser = user;
                OfflineCache.SetUserDetails(user);
                return true;
            }

            return false;
        }

        public async Task<bool> RefreshUser()
        {
            if (CurrentUser != null)
            {
                // Relies on CurrentUser for the id, which the null check above guarantees.
                var user = await GetUser();
                CurrentUser = user;
                OfflineCache.SetUserDetails(user);
                return true;
            }

            return false;
        }       

        /// <summary>
        /// Reads CurrentUser.Id with no null check, so it throws when nobody is signed in;
        /// RefreshUser guards against that, but direct callers must do so themselves.
        /// </summary>
        public async Task<User> GetUser()
        {
            var api = ApiFactory.GetApiClient();
            
            var user = await api.User(CurrentUser.Id);

            return user;
        }

        private async Task<User> UpdateUser(User user)
        {
            return await ApiFactory.GetApiClient().UpdateUser(user);
        }

        public async Task<bool> SendVerificationEmail()
        {
            return await ApiFactory.GetApiClient().SendVerificationEmail(CurrentUser.Id);
        }

        /// <summary>
        /// First step only: the response is returned and no local state changes; VerifyLoginAttempt
        /// completes the sign-in.
        /// </summary>
        public async Task<AuthenticationResponse> Login(string telephoneNumber, string regionCode)
        {
            return await ApiFactory.GetApiClient().LoginStepOne(SanitizedNumber(telephoneNumber, regionCode));
        }

        public async Task<AuthenticationResponse> ChangeTelephone(string telephoneNumber, string regionCode)
        {
            return await ApiFactory.GetApiClient().ChangeTelephone(SanitizedNumber(telephoneNumber, regionCode));
        }

        public async Task<bool> DeleteAccount(string feedback)
        {
            return await ApiFactory.GetApiClient().DeleteAccount(CurrentUser.Id, feedback);
        }

        /// <summary>
        /// The email address is passed through as given, with no normalising like the phone paths
        /// get.
        /// </summary>
        public async Task<AuthenticationResponse> LoginByEmail(string emailAddress)
        {
            return await ApiFactory.GetApiClient().LoginByEmail(emailAddress);
        }

        public async Task<bool> VerifyLoginAttempt(string telephoneNumber, string regionCode, string authorisationCode, ClientTypes appPlatform, string appVersion)
        {
            // Throws from the phone parser if the number cannot be parsed for the region.
            var authResponse = await ApiFactory.GetApiClient().LoginStepTwo(SanitizedNumber(telephoneNumber, regionCode), authorisationCode, appPlatform, appVersion);

            // A null or empty token counts as failure: CurrentUser, the token and IsAuthenticated
            // stay as they were and false is returned.
            if (!string.IsNullOrEmpty(authResponse.AuthorisationToken))
            {
                CurrentUser = authResponse.User;

                // The token must be set before SaveUser runs. SaveUser calls the API, and the
                // factory builds a new client only when it sees a new token.
                SessionManager.AuthToken = authResponse.AuthorisationToken;

                IsAuthenticated = true;

                // The result is SaveUser's, so a response that carried a token but no user still
                // sets the token and IsAuthenticated yet returns false.
                return await SaveUser();
            }

            return false;
        }

        /// <summary>
        /// Follows the same steps as VerifyLoginAttempt, including setting the token before
        /// SaveUser, but identifies the user by email and does no phone parsing.
        /// </summary>
        public async Task<bool> LoginVerificationByEmail(string email, string authorisationCode, ClientTypes appPlatform, string appVersion)
        {
            var authResponse = await ApiFactory.GetApiClient().LoginVerificationByEmail(email, authorisationCode, appPlatform, appVersion);

            if (!string.IsNullOrEmpty(authResponse.AuthorisationToken))
            {
                CurrentUser = authResponse.User;

                SessionManager.AuthToken = authResponse.AuthorisationToken;

                IsAuthenticated = true;

                return await SaveUser();
            }

            return false;
        }

        /// <summary>
        /// The region code is used to normalise the number and is also sent on its own.
        /// </summary>
        public async Task<AuthenticationResponse> Register(string fullName, string email, string telephoneNumber, string regionCode, bool verifyByEmail)
        {
            return await ApiFactory.GetApiClient().RegisterStepOne(fullName, email, SanitizedNumber(telephoneNumber, regionCode), regionCode, verifyByEmail);
        }

        /// <summary>
        /// Returns null if either the number or the region is empty. Otherwise it gives "+"
        /// followed by the country code and the national number, e.g. "07700 900123" with region
        /// "GB" becomes "+447700900123". A number that cannot be read throws InvalidTelephoneNumberException.
        /// </summary>
        private string SanitizedNumber(string telephoneNumber, string regionCode)
        {
            // Either value missing short-circuits before the parser, so an empty number never
            // throws.
            if (string.IsNullOrEmpty(telephoneNumber) || string.IsNullOrEmpty(regionCode))
            {
                return null;
            }

            PhoneNumber number;
            try
            {
                number = phoneNumberUtil.Parse(telephoneNumber, regionCode);
            }
            catch (NumberParseException)
            {
                throw new Exceptions.InvalidTelephoneNumberException();
            }
            return $"+{number.CountryCode}{number.NationalNumber}";
        }

        public async Task<bool> VerifyRegistration(string fullName, string email, string telephoneNumber, string regionCode, string AuthorisationCode, bool verifyByEmail, ClientTypes appPlatform, string appVersion)
        {
            var authResponse = await ApiFactory.GetApiClient().RegisterStepTwo(fullName, email, SanitizedNumber(telephoneNumber, regionCode), regionCode, AuthorisationCode, verifyByEmail, appVersion, appPlatform);

            if (!string.IsNullOrEmpty(authResponse.AuthorisationToken))
            {
                CurrentUser = authResponse.User;

                SessionManager.AuthToken = authResponse.AuthorisationToken;

                IsAuthenticated = true;

                // Success is reported once the token is stored, whatever SaveUser returns.
                await SaveUser();

                return true;
            }

            return false;
        }

        /// <summary>
        /// updateLocation defaults to true and is passed straight to the API.
        /// </summary>
        public async Task<bool> JoinClub(int clubId, bool updateLocation = true)
        {
            return await ApiFactory.GetApiClient().JoinClub(clubId, CurrentUser.Id, updateLocation);
        }

        public async Task<bool> LeaveClub()
        {
            return await ApiFactory.GetApiClient().LeaveClub(CurrentUser.Id);
        }

        public async Task<AuthenticationResponse> ChangeEmail(string emailAddress)
        {
            return await ApiFactory.GetApiClient().ChangeEmail(emailAddress);
        }

        /// <summary>
        /// On success the returned user is saved again through SaveUser, which makes a second API
        /// round trip and persists the result.
        /// </summary>
        public async Task<bool> ChangeDistanceType(DistanceTypeEnum displayDistanceType)
        {
            var changeDistanceTypeResponse = await ApiFactory.GetApiClient().ChangeDistanceType(CurrentUser.Id, displayDistanceType);

            // Any reason other than Success leaves CurrentUser unchanged.
            if (changeDistanceTypeResponse.Error == AuthErrorReason.Success)
            {
                CurrentUser = changeDistanceTypeResponse.User;

                await SaveUser();

                return true;
            }

            return false;
        }

        /// <summary>
        /// location is optional; a null location is sent as is in the request.
        /// </summary>
        public async Task<bool> ChangeHomeLocation(HomeLocationTypeEnum homeLocationType, MapPoint location = null)
        {
            var changeLocationRequest = new ChangeHomeLocationRequest
            {
                UserId = CurrentUser.Id,
                HomeLocatoinType = homeLocationType,
                Location = location
            };

            var changeDistanceTypeResponse = await ApiFactory.GetApiClient().ChangeHomeLocation(changeLocationRequest);

            // As in ChangeDistanceType, only Success replaces CurrentUser and triggers the extra
            // save; any other reason returns false with nothing changed locally.
            if (changeDistanceTypeResponse.Error == AuthErrorReason.Success)
            {
                CurrentUser = changeDistanceTypeResponse.User;

                await SaveUser();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Second step after ChangeEmail; the code from that step is checked by the server here.
        /// </summary>
        public async Task<bool> VerifyChangeEmail(string emailAddress, string code)
        {
            var authResponse = await ApiFactory.GetApiClient().VerifyChangeEmail(CurrentUser.Id, emailAddress, code);

            if (authResponse.Error == AuthErrorReason.Success)
            {
                CurrentUser = authResponse.User;

                await SaveUser();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Second step after ChangeTelephone; the number is normalised the same way as in the first
        /// step so both calls send the same form, and the region code is sent alongside.
        /// </summary>
        public async Task<bool> VerifyChangeTelephone(string telephone, string regionCode, string code)
        {
            var authResponse = await ApiFactory.GetApiClient().VerifyChangeTelephone(CurrentUser.Id, SanitizedNumber(telephone, regionCode), regionCode, code);

            if (authResponse.Error == AuthErrorReason.Success)
            {
                CurrentUser = authResponse.User;

                await SaveUser();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same success pattern as the other profile changes: the returned user is adopted
        /// and saved again.
        /// </summary>
        public async Task<bool> ChangeName(string name)
        {
            var authResponse = await ApiFactory.GetApiClient().ChangeName(CurrentUser.Id, name);

            if (authResponse.Error == AuthErrorReason.Success)
            {
                CurrentUser = authResponse.User;

                await SaveUser();

                return true;
            }

            return false;
        }
    }
}
