/*
 * Declares the sign-in state and the account operations on the current user. Login, LoginByEmail,
 * Register, ChangeEmail and ChangeTelephone each return an AuthenticationResponse. Each of them is
 * paired with a verify call that takes the same identity again plus the code sent to the user.
 */
using RalteLix.Common.Authentication;
using RalteLix.Common.Models.Tx;
using System.Threading.Tasks;

namespace RalteLix.Services.Interfaces
{
    public interface IAuthenticationService
    {
        bool IsAuthenticated { get; }

        User CurrentUser { get; }

        void LogOut();

        Task<bool> SaveUser();

        Task<bool> RefreshUser();

        Task<User> GetUser();

        Task<bool> SendVerificationEmail();

        Task<AuthenticationResponse> Login(string telephoneNumber, string regionCode);

        Task<AuthenticationResponse> ChangeTelephone(string telephoneNumber, string regionCode);

        Task<bool> DeleteAccount(string feedback);

        Task<AuthenticationResponse> LoginByEmail(string emailAddress);

        /// <summary>
        /// The second step after Login: the same telephone number and region, plus the
        /// authorisation code and the client platform and app version.
        /// </summary>
        Task<bool> VerifyLoginAttempt(string telephoneNumber, string regionCode, string authorisationCode, ClientTypes appPlatform, string appVersion);

        Task<bool> LoginVerificationByEmail(string email, string authorisationCode, ClientTypes appPlatform, string appVersion);

        Task<AuthenticationResponse> Register(string fullName, string email, string telephoneNumber, string regionCode, bool verifyByEmail);

        /// <summary>
        /// The second step after Register, repeating every Register argument and adding the code
        /// and the client details.
        /// </summary>
        Task<bool> VerifyRegistration(string fullName, string email, string telephoneNumber, string regionCode, string AuthorisationCode, bool verifyByEmail, ClientTypes appPlatform, string appVersion);

        Task<bool> JoinClub(int clubId, bool updateLocation = true);

        Task<bool> LeaveClub();

        Task<AuthenticationResponse> ChangeEmail(string emailAddress);

        Task<bool> ChangeDistanceType(DistanceTypeEnum displayDistanceType);

        /// <summary>
        /// location is optional and defaults to null.
        /// </summary>
        Task<bool> ChangeHomeLocation(HomeLocationTypeEnum homeLocationType, MapPoint location = null);

        Task<bool> VerifyChangeEmail(string emailAddress, string code);

        Task<bool> VerifyChangeTelephone(string telephone, string regionCode, string code);

        Task<bool> ChangeName(string name);
    }
}
