namespace RalteLix.Common.Authentication
{
    using RalteLix.Common.Models.Tx;

    /// <summary>
    /// The result of an authentication attempt, with a token string, the user, a role and an
    /// AuthErrorReason, where None (0) means no error.
    /// </summary>
    public class AuthenticationResponse
    {
        public string AuthorisationToken { get; set; }

        public User User { get; set; }

        public string Role { get; set; }

        public AuthErrorReason Error { get; set; }
    }
}
