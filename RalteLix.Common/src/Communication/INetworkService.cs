namespace RalteLix.Common.Communication
{
    /// <summary>
    /// One synchronous check that reports whether an internet connection is available.
    /// </summary>
    public interface INetworkService
    {
        bool IsInternetAvailable();
    }
}
