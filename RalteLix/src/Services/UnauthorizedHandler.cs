using RalteLix.Common.Communication;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalteLix.Services
{
    /// <summary>
    /// A rejected token sends the user to the logout page.
    /// </summary>
    public class UnauthorizedHandler : IUnauthorizedHandler
    {
        public Task RaiseUserUnauthorized()
        {
            var tcs = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ((App)Application.Current).RedirectToLogout();
                tcs.SetResult(true);
            });
            return tcs.Task;
        }
    }
}
