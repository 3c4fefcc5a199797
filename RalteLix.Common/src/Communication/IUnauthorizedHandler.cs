namespace RalteLix.Common.Communication
{
    using System.Threading.Tasks;

    /// <summary>
    /// One asynchronous method that signals the current user is not authorized.
    /// </summary>
    public interface IUnauthorizedHandler
    {
        Task RaiseUserUnauthorized();
    }
}
