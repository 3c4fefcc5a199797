/*
 * Declares storing, reading and clearing the auth code and user details; writes and Clear report
 * success as a bool.
 */
using RalteLix.Common.Models.Tx;

namespace RalteLix.Services.Interfaces
{
    public interface IAuthStorage
    {
        bool Clear();

        string GetAuthCode();

        User GetUserDetails();

        bool SetAuthCode(string code);

        bool SetUserDetails(User usr);
    }
}
