/*
 * Lets the signed-in user search for a club, join one or leave their current one, then returns to
 * the previous page with a "refresh" message. Searching runs through SearchCommand: UpdateResults
 * queries the club service off the UI thread and publishes the matches as ClubResults on the main
 * thread. Joining starts from a ClubSelectedMessage on the messenger hub, whose handler hands the
 * sender to UpdateClub. The subscription is made in the constructor and removed in
 * OnNavigatedFrom. UpdateLocation, cleared by the DoNotUpdateLocation navigation key, is passed
 * through to the join call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Analytics;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RalteLix.ViewModels.Profile
{
    public class EditClubViewModel : PrismBaseViewModel
    {
        /// <summary>
        /// Kept so that OnNavigatedFrom can remove exactly the subscription the constructor
        /// created.
        /// </summary>
        private readonly TinyMessageSubscriptionToken _clubSelectedSubscriptionToken;

        private bool _displayResults;
        private string _searchTerm;
        private List<ClubViewModel> _clubResults;

        public EditClubViewModel(
            IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication,
            userRegions, profiles, avatars, clubs, visits, messaging)
        {
            // Starts empty so a bound list has a non-null source before the first search.
            _clubResults = new List<ClubViewModel>();

            // Each selection message starts a join with the club that sent it; the as-cast yields
            // null for any sender of another type.
            _clubSelectedSubscriptionToken = Messaging.Subscribe<ClubSelectedMessage>(message => {
                UpdateClub(message.Sender as ClubViewModel);
            });

            SearchCommand = new AsyncCommand(async () => {
                await UpdateResults(SearchTerm);
            });

            BackClickedCommand = new AsyncCommand(BackClicked);
            LeaveClubCommand = new AsyncCommand(LeaveClubClicked);
        }

        /// <summary>
        /// Leaves the club and then saves the user, in that order. If either call throws, the error
        /// is reported, IsBusy is cleared on the main thread and no navigation happens. On success
        /// the user goes one page up with a "refresh" message, falling back to GoBackAsync with the
        /// same parameters when the relative navigation reports failure.
        /// </summary>
        private async Task LeaveClubClicked()
        {
            IsBusy = true;
            try
            {
                await Authentication.LeaveClub();
                await Authentication.SaveUser();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Device.BeginInvokeOnMainThread(() => IsBusy = false);
                return;
            }
            Analytics.TrackEvent("Left a club");

            Device.BeginInvokeOnMainThread(async () => {
                IsBusy = false;
                var navParams = new NavigationParameters {{"refresh", "You have left your club"}};

                var result = await NavigationService.NavigateAsync("../", navParams);
                if (!result.Success)
                {
                    await NavigationService.GoBackAsync(navParams);
                }
            });
        }

        /// <summary>
        /// Tries a relative navigation one level up first and uses GoBackAsync only when that
        /// navigation reports failure.
        /// </summary>
        private async Task BackClicked()
        {
            var result = await NavigationService.NavigateAsync("../");
            if (!result.Success)
            {
                await NavigationService.GoBackAsync();
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Only the key's presence matters and its value is ignored; once cleared,
            // UpdateLocation stays false for this instance.
            if (parameters.ContainsKey("DoNotUpdateLocation"))
            {
                UpdateLocation = false;
            }
            
            LogScreenView("Change Club");
        }
        
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            UnsubscribeAllMessages();
        }
        
        public ICommand SkipClickedCommand { get; }
        
        /// <summary>
        /// Starts the join in the background without awaiting it, so the message handler returns at
        /// once. JoinClub gets the current UpdateLocation value, the user is then saved, and the
        /// navigation back mirrors LeaveClubClicked. A failure is only reported to Crashes: no
        /// navigation occurs and IsBusy is left as it was.
        /// </summary>
        private void UpdateClub(ClubViewModel newClub)
        {
            Task.Run(async () =>
            {
                try
                {
                    await Authentication.JoinClub(newClub.Id, UpdateLocation);
                    await Authentication.SaveUser();
                    Analytics.TrackEvent("Joined a club", new Dictionary<string, string> {{"Club", newClub.Name}});
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        IsBusy = false;
                        
                        var navParams = new NavigationParameters {{"refresh", "Your team has been updated"}};
                        var result = await NavigationService.NavigateAsync("../", navParams);
                        if (!result.Success)
                        {
                            await NavigationService.GoBackAsync(navParams);
                        }
                    });
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
            });
        }
        
        private void UnsubscribeAllMessages()
        {
            Messaging.Unsubscribe(_clubSelectedSubscriptionToken);
        }

        public bool UpdateLocation { get; set; } = true;

        public bool DisplayResults
        {
            get => _displayResults;
            set => SetProperty(ref _displayResults, value);
        }

        public string SearchTerm
        {
            get => _searchTerm;
            set => SetProperty(ref _searchTerm, value);
        }

        /// <summary>
        /// The search runs on a pool thread, but ClubResults and DisplayResults are assigned on the
        /// main thread because they are bound. Each result is wrapped with the same messenger hub
        /// this view model subscribes on and with the current user's id.
        /// </summary>
        private async Task UpdateResults(string searchTerm)
        {
            await Task.Run(async () =>
            {
                var matches = await Clubs.Search(searchTerm);

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ClubResults = matches
                        .Select(m => new ClubViewModel(Messaging, Visits, Authentication.CurrentUser.Id, m)).ToList();
                    DisplayResults = true;
                });
            });
        }
        
        public List<ClubViewModel> ClubResults
        {
            get => _clubResults;
            set => SetProperty(ref _clubResults, value);
        }

        public ICommand SearchCommand { get; }
        public ICommand LeaveClubCommand { get; }

        public bool CanLeaveClub => false;
    }
}
