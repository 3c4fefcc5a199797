/*
 * Shows the users who liked one feed item, identified by an entity type and id taken from the
 * navigation parameters. A new navigation first marks the given notification as read when one is
 * passed. It then fetches the likes on a background task and publishes them as user rows on the
 * main thread. Every arrival logs a screen view.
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
    /// Who liked one feed activity. Opened from a feed item or from a like notification, which it
    /// marks as read.
    /// </summary>
    public class LikesViewModel : PrismBaseViewModel
    {
        private IFeedService FeedSvc;

        public LikesViewModel(IAnalyticsLoggingService analyticsLoggingService,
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

        private ObservableCollection<BaseUserInfoViewModel> _likes;
        public ObservableCollection<BaseUserInfoViewModel> Likes
        {
            get { return _likes; }
            set { SetProperty(ref _likes, value); }
        }

        /// <summary>
        /// Public so the list can be loaded for any entity; each successful call replaces Likes
        /// with a fresh collection.
        /// </summary>
        public void LoadData(string targetEntityType, Guid targetEntityId)
        {
            IsLoading = true;

            Task.Run(async () =>
            {
                try
                {
                    var users = (await FeedSvc.ActivityLikes(targetEntityType, targetEntityId))
                            .Select(u => new BaseUserInfoViewModel(Authentication, Avatars, NavigationService, u));

                    // The collection is built off the UI thread and assigned whole on the main
                    // thread.
                    var list = new ObservableCollection<BaseUserInfoViewModel>(users);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Likes = list;
                        IsLoading = false;
                    });
                }
                catch (Exception)
                {
                    // A failed fetch clears only the spinner. Likes keeps its earlier value, which
                    // is null on the first load, and the error isn't reported.
                    Device.BeginInvokeOnMainThread(() => IsLoading = false);
                }
            });
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                if (parameters.ContainsKey("notificationId"))
                {
                    // The id is handed over as text, whatever type the parameter value holds.
                    FeedSvc.ReadNotification(parameters["notificationId"].ToString());
                }
                // targetEntityId must be a Guid in text form, or Guid.Parse throws;
                // targetEntityType is passed through unchanged.
                LoadData(parameters["targetEntityType"].ToString(), Guid.Parse(parameters["targetEntityId"].ToString()));
            }
            LogScreenView("Likes");
        }
    }
}
