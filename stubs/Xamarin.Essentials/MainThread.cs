// Stand-in for Xamarin.Essentials' MainThread: hands work to Xamarin.Forms' dispatcher (the host's), or runs it inline when no platform is set up.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (HasPlatform)
                Device.BeginInvokeOnMainThread(action);
            else
                action();
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
            => HasPlatform ? Device.InvokeOnMainThreadAsync(funcTask) : funcTask();

        static bool HasPlatform
        {
            get
            {
                try
                {
                    return Device.PlatformServices != null;
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }
        }
    }
}
