/*
 * Builds the feed page's visual tree in code and binds each control by property name to the page's
 * binding context, which the binding names take to be a FeedViewModel. A top bar holds the
 * notifications icon with its badge and an add-friends button. Below it, the feed is a collection
 * inside a pull-to-refresh view inside a task loader, all fed from the view model's Loader. The
 * whole grid goes into the existing popupLayout, which becomes the page content, so popupLayout
 * and collection must be set before this runs.
 */
using RalteLix.Utilities;
using RalteLix.ViewModels;
using RalteLix.ViewModels.Partials;
using Sharpnado.TaskLoaderView;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    public partial class FeedPage : ContentPage, IHasCollectionView
    {
        private void BuildFeedLayout()
        {
            // Gives each view its own recognizer; the command binding resolves through the binding
            // context the recognizer inherits from that view.
            void AddNotificationsTap(View view)
            {
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(FeedViewModel.ViewNotificationsClickedCommand));
                view.GestureRecognizers.Add(tap);
            }

            var notificationsIcon = new Image { Source = "notifications.png" };
            AddNotificationsTap(notificationsIcon);

            var notificationsBadgeLabel = new Label { Text = "New" };
            AddNotificationsTap(notificationsBadgeLabel);

            var notificationsBadge = new Frame { Content = notificationsBadgeLabel };
            // The badge shows while there are unseen notifications; viewing them clears it.
            notificationsBadge.SetBinding(IsVisibleProperty, nameof(FeedViewModel.HasNotifications));
            AddNotificationsTap(notificationsBadge);

            var notificationsGrid = new Grid();
            notificationsGrid.Children.Add(notificationsIcon);
            notificationsGrid.Children.Add(notificationsBadge);
            // With the tap on the icon, label, badge and grid, a tap anywhere in the notifications
            // area reaches ViewNotificationsClickedCommand.
            AddNotificationsTap(notificationsGrid);

            var notificationsLoader = new TaskLoaderView { Content = notificationsGrid };
            // The icon area follows the state of NotificationsLoader, a notifier separate from the
            // feed's Loader.
            notificationsLoader.SetBinding(TaskLoaderView.TaskLoaderNotifierProperty, nameof(FeedViewModel.NotificationsLoader));

            var addFriendsButton = new Button { Text = "Add friends" };
            addFriendsButton.SetBinding(Button.CommandProperty, nameof(FeedViewModel.AddFriendsCommand));

            var topBar = new StackLayout { Orientation = StackOrientation.Horizontal };
            topBar.Children.Add(notificationsLoader);
            topBar.Children.Add(addFriendsButton);

            // TwoWay, so when the popup closes from the UI, false is written back to
            // OptionsVisible.
            popupLayout.SetBinding(SfPopupLayout.IsOpenProperty, nameof(FeedViewModel.OptionsVisible), BindingMode.TwoWay);

            // A threshold of 0 runs LoadMoreCommand only once the last item comes into view.
            collection.RemainingItemsThreshold = 0;
            collection.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, nameof(FeedViewModel.LoadMoreCommand));
            collection.SetBinding(ItemsView.ItemsSourceProperty, "Loader.Result");
            // Binds the header to the view model itself, so the template's bindings resolve
            // against it.
            collection.SetBinding(StructuredItemsView.HeaderProperty, ".");
            // The template builds a fresh header each time, so its add-friends button is a
            // separate control from the top bar's.
            collection.HeaderTemplate = new DataTemplate(() =>
            {
                var headerAddFriendsButton = new Button { Text = "Add friends" };
                headerAddFriendsButton.SetBinding(Button.CommandProperty, nameof(FeedViewModel.AddFriendsCommand));

                var postUpdateButton = new Button { Text = "Post an update" };
                postUpdateButton.SetBinding(IsVisibleProperty, nameof(FeedViewModel.ShowPostUpdate));
                postUpdateButton.SetBinding(Button.CommandProperty, nameof(FeedViewModel.AddStatusUpdateCommand));

                var header = new StackLayout();
                header.Children.Add(headerAddFriendsButton);
                header.Children.Add(postUpdateButton);
                return header;
            });

            var loadingMoreIndicator = new ActivityIndicator();
            loadingMoreIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(FeedViewModel.IsLoadingMore));
            loadingMoreIndicator.SetBinding(IsVisibleProperty, nameof(FeedViewModel.IsLoadingMore));

            var footer = new StackLayout();
            // Hidden together with the indicator, so the footer takes no space while no page is
            // loading.
            footer.SetBinding(IsVisibleProperty, nameof(FeedViewModel.IsLoadingMore));
            footer.Children.Add(loadingMoreIndicator);
            collection.Footer = footer;

            var refreshView = new RefreshView { Content = collection };
            refreshView.SetBinding(RefreshView.CommandProperty, "Loader.RefreshCommand");
            // TwoWay, so a pull gesture sets ShowRefresher to true and the loader can set it back
            // to end the spinner.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "Loader.ShowRefresher", BindingMode.TwoWay);

            var feedLoader = new TaskLoaderView { Content = refreshView };
            feedLoader.SetBinding(TaskLoaderView.TaskLoaderNotifierProperty, nameof(FeedViewModel.Loader));

            // The Auto row fits the top bar, and the Star row gives the feed the remaining height.
            var layout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            layout.Children.Add(topBar, 0, 0);
            layout.Children.Add(feedLoader, 0, 1);

            popupLayout.Content = layout;
            Content = popupLayout;
        }
    }
}
