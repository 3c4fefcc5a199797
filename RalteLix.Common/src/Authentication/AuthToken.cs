/*
 * Holds the details of an authentication token: the user id, its expiry time, an API version and a
 * role.
 */
namespace RalteLix.Common.Authentication
{
    using System;

    public class AuthToken
    {
        public int UserId { get; set; }

        public DateTime ValidUntil { get; set; }

        public int ApiVersion { get; set; }

        public string Role { get; set; }
    }
}
