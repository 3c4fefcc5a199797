/*
 * Loads the current user's notifications through IFeedService and exposes them as
 * NotificationViewModel items. LoadData fetches off the UI thread and wraps each notification with
 * the services the item needs to open itself. It then assigns the whole collection on the main
 * thread. Loading happens only on a fresh navigation.
 */
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TinyMessenger;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// The current user's notifications, newest first. Opening one is the item's own job
    /// (NotificationViewModel).
    /// </summary>
    public class NotificationsViewModel : PrismBaseViewModel
    {
        /// <summary>
        /// The only source of notifications, set once in the constructor.
        /// </summary>
        private IFeedService FeedSvc;

        public NotificationsViewModel(IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging,
            IFeedService feedSvc) : base(navigationService,
                                         analyticsLoggingService,
                                         authentication,
                                         userRegions,
                                         profiles,
                                         avatars,
                                         clubs,
                                         visits,
                                         messaging)
        {
            FeedSvc = feedSvc;
        }

        private ObservableCollection<NotificationViewModel> _notifications;
        public ObservableCollection<NotificationViewModel> Notifications
        {
            get { return _notifications; }
            set { SetProperty(ref _notifications, value); }
        }

        public void LoadData()
        {
            IsLoading = true;

            Task.Run(async () =>
            {
                try
                {
                    // The Select is deferred, so it runs when the collection below is built, still
                    // off the UI thread.
                    var notifications = (await FeedSvc.Notifications())
                            .Select(n => new NotificationViewModel(n, Authentication, Avatars, NavigationService, Messaging));

                    var list = new ObservableCollection<NotificationViewModel>(notifications);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Notifications = list;
                        IsLoading = false;
                    });
                }
                catch (Exception)
                {
                    // A failed fetch only clears the spinner. Notifications keeps its previous
                    // value, which is null before the first load.
                    Device.BeginInvokeOnMainThread(() => IsLoading = false);
                }
            });
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Coming back from an opened notification keeps the list, whose item shows as read.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                LoadData();
            }
            // Logged on every arrival, returns included.
            LogScreenView("Notifications");
        }
    }
}
