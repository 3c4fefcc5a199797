// Stand-in for Acr.UserDialogs (Acr.UserDialogs): Toast prints and records its message; ConfirmAsync asks through the current page's alert (DisplayAlert), which the host shows with its buttons.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Toast(string message, TimeSpan? dismissTimer = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null,
            CancellationToken? cancelToken = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogsImplementation();
    }

    public class UserDialogsImplementation : IUserDialogs
    {
        private readonly List<string> _toasts = new List<string>();

        /// <summary>Every toast message shown so far, oldest first.</summary>
        public IReadOnlyList<string> Toasts => _toasts;

        public IDisposable Toast(string message, TimeSpan? dismissTimer = null)
        {
            lock (_toasts)
                _toasts.Add(message);
            Console.WriteLine($"[toast] {message}");
            return new NoOpDisposable();
        }

        /// <summary>
        /// Shows the question as an alert on the current main page (title, message, OK and Cancel) and answers
        /// true when OK is chosen. With no page to show it on, the answer is false.
        /// </summary>
        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null,
            CancellationToken? cancelToken = null)
        {
            var page = Application.Current?.MainPage;
            if (page == null)
                return Task.FromResult(false);
            return page.DisplayAlert(title, message, okText ?? "OK", cancelText ?? "Cancel");
        }

        private sealed class NoOpDisposable : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
