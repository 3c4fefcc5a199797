// Stand-in for Xamarin.Essentials' Launcher, Browser and PhoneDialer: prints what would be opened and records it.
using System;
using System.Threading.Tasks;
using Xamarin.Essentials.Testing;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            DeviceActions.Record($"[launcher] open {uri.OriginalString}");
            return Task.CompletedTask;
        }

        public static Task<bool> TryOpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));
            DeviceActions.Record($"[launcher] open {uri}");
            // Always reports true here, while Xamarin.Essentials gives false when no app on the
            // device can open the URI.
            return Task.FromResult(true);
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri), BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            DeviceActions.Record($"[browser] open {uri.OriginalString}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            DeviceActions.Record($"[dialer] call {number}");
        }
    }
}
