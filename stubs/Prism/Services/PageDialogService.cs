// Stand-in for Prism's IPageDialogService (Prism.Services): alerts and action sheets shown through Xamarin.Forms' own Page.DisplayAlert/DisplayActionSheet on the page on top of the screen.
using System;
using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);

        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);

        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
    }

    internal sealed class PageDialogService : IPageDialogService
    {
        /// <summary>
        /// Dialogs go to the page on top of the screen, which may be a modal page or a popup,
        /// unlike Prism, which calls DisplayAlert and DisplayActionSheet on Application.MainPage.
        /// </summary>
        private static Page Top => PageLifecycle.TopPage() ?? throw new InvalidOperationException("No page is shown to hold the dialog.");

        public Task DisplayAlertAsync(string title, string message, string cancelButton)
            => Top.DisplayAlert(title, message, cancelButton);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
            => Top.DisplayAlert(title, message, acceptButton, cancelButton);

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
            => Top.DisplayActionSheet(title, cancelButton, destroyButton, otherButtons);
    }
}
