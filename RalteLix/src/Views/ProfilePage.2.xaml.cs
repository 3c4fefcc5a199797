/*
 * Turns events raised by the profile view model into user-facing actions: confirmation dialogs,
 * toasts, navigation to the splash page and the store review page. It also places a map view into
 * its container when asked. Clear and delete each follow the same path: confirm, then hand back to
 * the view model, whose outcome returns here through a completed or error event.
 */
using System;
using Acr.UserDialogs;
using RalteLix.Utilities;
using RalteLix.ViewModels;
using Plugin.StoreReview;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage, IHasMap
    {
        public ProfilePage()
        {
            // The subscriptions below cast BindingContext to ProfileViewModel, so
            // InitializeComponent must have set it to one; otherwise the cast yields null and the
            // first subscription throws.
            InitializeComponent();
            (BindingContext as ProfileViewModel).OnConfirmDeleteCommand += ConfirmDelete;
            (BindingContext as ProfileViewModel).OnConfirmClearCommand += ConfirmClear;
            (BindingContext as ProfileViewModel).OnClearCompletedCommand += DisplayCleared;
            (BindingContext as ProfileViewModel).OnDeleteCompletedCommand += DisplayDeleted;
            (BindingContext as ProfileViewModel).OnErrorClearingCommand += ErrorClearing;
            (BindingContext as ProfileViewModel).OnErrorDeletingCommand += ErrorDeleting;
            (BindingContext as ProfileViewModel).OnGetReviewCommand += LeaveReview;
            (BindingContext as ProfileViewModel).SetMapCommand += SetMap;
        }

        private async void DisplayCleared(object sender, EventArgs e)
        {
            UserDialogs.Instance.Toast(AppResources.AccountCleared);
            // Each toast is followed by opening the store subscriptions page externally and then
            // pushing a new SplashPage. The same sequence follows a delete.
            await Launcher.OpenAsync(new Uri("https://play.google.com/store/account/subscriptions"));
            await Navigation.PushAsync(new SplashPage());
        }

        private async void DisplayDeleted(object sender, EventArgs e)
        {
            UserDialogs.Instance.Toast(AppResources.AccountDeleted);
            await Launcher.OpenAsync(new Uri("https://play.google.com/store/account/subscriptions"));
            await Navigation.PushAsync(new SplashPage());
        }

        private async void ErrorClearing(object sender, EventArgs e)
        {
            UserDialogs.Instance.Toast(AppResources.AccountClearError);
        }

        private async void ErrorDeleting(object sender, EventArgs e)
        {
            UserDialogs.Instance.Toast(AppResources.AccountDeleteError);
        }

        private async void ConfirmClear(object sender, EventArgs e)
        {
            // Cancelling resets IsLoading so the busy state ends. Accepting calls ClearConfirmed,
            // and its result arrives through the cleared or error-clearing handlers.
            var response = await UserDialogs.Instance.ConfirmAsync(AppResources.ConfirmClear);
            if (!response)
                (BindingContext as ProfileViewModel).IsLoading = false;
            else
                (BindingContext as ProfileViewModel).ClearConfirmed();
        }

        private async void ConfirmDelete(object sender, EventArgs e)
        {
            var response = await UserDialogs.Instance.ConfirmAsync(AppResources.ConfirmDelete);
            if (!response)
                (BindingContext as ProfileViewModel).IsLoading = false;
            else
                (BindingContext as ProfileViewModel).DeleteConfirmed();
        }

        /// <summary>
        /// Hides the review options and sets CanGoBack before opening the store review page for the
        /// app's package id.
        /// </summary>
        private void LeaveReview(object sender, EventArgs e)
        {
            (BindingContext as ProfileViewModel).ReviewOptionsVisible = false;
            (BindingContext as ProfileViewModel).CanGoBack = true;
            CrossStoreReview.Current.OpenStoreReviewPage("de.evvenex.RalteLix");
        }

        public void SetMap(System.Func<object> mapControl)
        {
            // Calls the supplied factory each time this runs. Its result must be a View, or the
            // cast throws InvalidCastException.
            mapContainer.Children.Add((View)mapControl());
        }
    }
}
