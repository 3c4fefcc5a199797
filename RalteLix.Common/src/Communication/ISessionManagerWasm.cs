namespace RalteLix.Common.Communication
{
    using System.Threading.Tasks;

    /// <summary>
    /// Reads and stores the authentication token through asynchronous methods, not through a
    /// property.
    /// </summary>
    public interface ISessionManagerWasm
    {
        Task<string> GetAuthTokenAsync();

        Task SetAuthTokenAsync(string token);
    }
}
