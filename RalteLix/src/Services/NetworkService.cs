/*
 * Reports the internet as available only when Xamarin.Essentials says NetworkAccess is Internet;
 * Local, ConstrainedInternet or None all count as offline.
 */
using RalteLix.Common.Communication;
using Xamarin.Essentials;

namespace RalteLix.Services
{
    public class NetworkService : INetworkService
    {
        public bool IsInternetAvailable()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
