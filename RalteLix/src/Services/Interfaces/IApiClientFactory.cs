/*
 * Declares the single source from which the services obtain an ApiClient on each call.
 */
using RalteLix.Common.Communication;

namespace RalteLix.Services.Interfaces
{
    public interface IApiClientFactory
    {
        ApiClient GetApiClient();
    }
}
