/*
 * Backs a grounds hub screen: five commands each open a fixed page through the shared
 * NavigationService, and a "Grounds" screen view is logged at most once per visit. Arrival can
 * come two ways, by tab activation through IActiveAware or by Prism navigation to the page, and
 * both lead to TryLogStat. That method checks and sets loggedStatSinceArrived, so arriving both
 * ways logs only once. Deactivation and navigating away clear the flag, so the next arrival logs
 * again.
 */
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using TinyMessenger;
using Prism.Commands;
using Prism;
using Prism.Mvvm;

namespace RalteLix.ViewModels
{
    public class AddGroundsViewModel : PrismBaseViewModel, IActiveAware
    {
        private bool _IsActive;
        /// <summary>
        /// Shared between the activation and navigation paths; true means this visit's screen view
        /// is already logged.
        /// </summary>
        private bool loggedStatSinceArrived;
        public event EventHandler IsActiveChanged;
        public AddGroundsViewModel(INavigationService navigationService,
                                   IAnalyticsLoggingService analyticsLoggingService,
                                   IAuthenticationService authentication,
                                   IUserRegionService userRegions,
                                   IProfileService profiles,
                                   IAvatarService avatars,
                                   IClubDataService clubs,
                                   IVisitsService visits,
                                   ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            NavigateToBrowseGroundsCommand = new AsyncCommand(NavigateToBrowse);
            NavigateToSearchGroundsCommand = new AsyncCommand(NavigateToSearch);
            NavigateToClubsNearbyCommand = new AsyncCommand(NavigateToClubsNearby);
            NavigateToFavouritesCommand = new AsyncCommand(NavigateToFavourites);
            NavigateToAdvancedSearchGroundsCommand = new AsyncCommand(NavigateToAdvancedSearch);
        }

        private async Task NavigateToAdvancedSearch()
        {
            await NavigationService.NavigateAsync("GroundsByAdvancedSearchPage");
        }

        private async Task NavigateToFavourites()
        {
            await NavigationService.NavigateAsync("FavouritesPage");
        }

        private async Task NavigateToSearch()
        {
            await NavigationService.NavigateAsync("GroundsBySearchPage");
        }

        private async Task NavigateToBrowse()
        {
            await NavigationService.NavigateAsync("GroundsByCountryPage");
        }

        /// <summary>
        /// Returns the navigation task directly instead of awaiting it; the command still awaits it
        /// like the others.
        /// </summary>
        private Task NavigateToClubsNearby()
        {
            return NavigationService.NavigateAsync("ClubsNearbyPage");
        }

        public ICommand NavigateToBrowseGroundsCommand { get; }
        public ICommand NavigateToSearchGroundsCommand { get; }
        public ICommand NavigateToClubsNearbyCommand { get; }
        public ICommand NavigateToFavouritesCommand { get; }
        public ICommand NavigateToAdvancedSearchGroundsCommand { get; }

        #region IActiveAware implementation
        public bool IsActive
        {
            get => _IsActive;
            set
            {
                // Compared before storing the new value, since afterwards both would always match;
                // setting true twice runs OnActivate only once.
                var changed = !(value == _IsActive);
                _IsActive = value;

                if (changed)
                {
                    if (value)
                    {
                        OnActivate();
                    }
                    else
                    {
                        OnDeactivate();
                    }
                }

            }
        }

        /// <summary>
        /// Only resets the flag, so the next activation can log a fresh view.
        /// </summary>
        private void OnDeactivate()
        {
            loggedStatSinceArrived = false;
        }

        private void OnActivate()
        {
            TryLogStat();
        }

        /// <summary>
        /// For example, after OnNavigatedTo logs and sets the flag, a following activation returns
        /// here without logging again.
        /// </summary>
        private void TryLogStat()
        {
            if (loggedStatSinceArrived)
            {
                return;
            }

            LogScreenView("Grounds", null);
            // Set only after LogScreenView returns, so if that call throws the flag stays false
            // and the next arrival tries again.
            loggedStatSinceArrived = true;
        }

        #endregion
        #region navigation events

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            TryLogStat();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Reset here as well as in OnDeactivate, so leaving by navigation also lets the next
            // arrival log.
            loggedStatSinceArrived = false;
        }
        #endregion
    }

}
