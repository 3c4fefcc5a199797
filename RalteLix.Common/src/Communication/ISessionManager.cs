namespace RalteLix.Common.Communication
{
    /// <summary>
    /// Keeps the current authentication token as a string that can be read and set.
    /// </summary>
    public interface ISessionManager
    {
        string AuthToken { get; set; }
    }
}
