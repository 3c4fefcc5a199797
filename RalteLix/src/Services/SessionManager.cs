using RalteLix.Common.Communication;

namespace RalteLix.Services
{
    /// <summary>
    /// The session token is the stored AuthCode, so it survives a restart.
    /// </summary>
    public class SessionManager : ISessionManager
    {
        private readonly AuthStorageService storage;

        public SessionManager(AuthStorageService storage)
        {
            this.storage = storage;
        }

        public string AuthToken
        {
            get => storage.GetAuthCode();
            set => storage.SetAuthCode(value);
        }
    }
}
