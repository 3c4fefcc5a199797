/*
 * Drives the confirmation screen shown after a purchase, offering primary, secondary and close
 * actions whose targets depend on what was bought. On a fresh navigation to the page, the
 * "subscribedActions" parameter chooses between a map-focused action set and a standard one, and
 * an optional "mapinfo" parameter is kept for the map action. Each action leaves this screen by
 * relative navigation, first trying to remove two pages and falling back to one. The close action
 * also becomes the back command, so back and Close behave the same.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using RalteLix.Common;
using RalteLix.Common.Communication;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Microsoft.Extensions.Caching.Memory;
using TinyMessenger;
using Prism.Services;
using Xamarin.CommunityToolkit.ObjectModel;
using Microsoft.Extensions.Options;

namespace RalteLix.ViewModels.Subscription
{
    public class SubscribedViewModel : PrismBaseViewModel
    {
        private IErrorService _toast;
        private IUnauthorizedHandler _unauthorizedHandler;
        private IEntitlementsService _entitlements;
        private SubscribedActionsViewModel _subscribedActions;

        /// <summary>
        /// Set only in OnNavigatedTo from the "mapinfo" parameter and null when that parameter is
        /// absent; the View map command reads it when it runs, not when it is built.
        /// </summary>
        TitledMapViewModel MapInfo;
        public ICommand ViewProfileMapClickedCommand { get; }
        public ICommand ViewStatsClickedCommand { get; }

        /// <summary>
        /// Keeps the error, unauthorized-handling and entitlements services; the remaining services
        /// go to the base class.
        /// </summary>
        public SubscribedViewModel(IAnalyticsLoggingService analyticsLoggingService, INavigationService navigationService, IErrorService toast,
                                            IAuthenticationService authentication, IUserRegionService userRegions, IEntitlementsService entitlements,
                                            IProfileService profiles, IAvatarService avatars, IClubDataService clubs,
                                            IVisitsService visits, ITinyMessengerHub messaging,
                                            IUnauthorizedHandler unauthorizedHandler)
            
            : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            _toast = toast;
            _unauthorizedHandler = unauthorizedHandler;
            _entitlements = entitlements;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public async Task LoadData(bool showIsLoading = true)
        {
 
        }

        public SubscribedActionsViewModel SubscribedActions 
        {
            get => _subscribedActions;
            set => SetProperty(ref _subscribedActions, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Actions are built only when the navigation mode is New; returning to this page by
            // back navigation keeps the set already chosen, and the commands are not replaced.
            if(parameters.GetNavigationMode() == NavigationMode.New)
            {
                var subscribedActionParam = parameters.GetValue<string>("subscribedActions");
                MapInfo = parameters.TryGetValue<TitledMapViewModel>("mapinfo", out var map) ? map : null;

                //Move along the actions as per what the user had purchased
                if (subscribedActionParam == "achievements")
                {
                    SubscribedActions = GetMapSubscriptionActions();
                }
                else
                {
                    // Any value other than the exact string "achievements", including a missing
                    // parameter, gets the standard set.
                    SubscribedActions = GetStandardSubscriptionActions();
                }

                // Rebinding back to the Close command gives back the same two-pages-then-one-page
                // navigation as the Close button.
                BackClickedCommand = SubscribedActions.CloseAction.Command;
            }

            parameters.GetNavigationMode();

            // Logged on every arrival, including back navigation, unlike the action setup above.
            LogScreenView("Subscribed");
        }

        /// <summary>
        /// Map-focused set used after an achievements purchase: View map carries MapInfo to
        /// MapDistancePage, View stats opens StatsPage, and Close leaves the screen.
        /// </summary>
        public SubscribedActionsViewModel GetMapSubscriptionActions()
        {
            return new SubscribedActionsViewModel()
            {
                PrimaryAction = new SubscribedActionViewModel()
                {
                    Command = new AsyncCommand(async () => {

                        var navParams = new NavigationParameters() {
                            { "mapinfo", MapInfo }
                        };

                        // "../../MapDistancePage" removes two pages from the stack and then pushes
                        // the map page; for example, a stack of A, B, Subscribed becomes A,
                        // MapDistancePage. If that result is not Success, "../" removes only this
                        // page instead, giving A, B, MapDistancePage.
                        if (!(await NavigationService.NavigateAsync("../../MapDistancePage", navParams)).Success)
                        {
                           await NavigationService.NavigateAsync("../MapDistancePage", navParams);
                        }
                    }),
                    Text = "View map"
                },
                SecondaryAction = new SubscribedActionViewModel()
                {
                    Command = new AsyncCommand(async () => {

                        var navigationPath = NavigationService.GetNavigationUriPath();

                        if (!(await NavigationService.NavigateAsync("../../StatsPage")).Success)
                        {
                            await NavigationService.NavigateAsync("../StatsPage");
                        }
                    }),
                    Text = "View stats"
                },
                CloseAction = new SubscribedActionViewModel()
                {
                    Command = new AsyncCommand(async () => {
                        // Close removes two pages, and if that navigation fails it removes only
                        // this page.
                        if (!(await NavigationService.NavigateAsync("../../")).Success)
                        {
                            await NavigationService.NavigateAsync("../");
                        }
                    }),
                    Text = "Close"
                }
            };
        }

        /// <summary>
        /// Standard set: stats come first, then the profile map, which here gets no "mapinfo"
        /// parameter.
        /// </summary>
        public SubscribedActionsViewModel GetStandardSubscriptionActions()
        {
            return new SubscribedActionsViewModel()
            {
                PrimaryAction = new SubscribedActionViewModel()
                {
                    Command = new AsyncCommand(async () => {

                        var navigationPath = NavigationService.GetNavigationUriPath();

                        if (!(await NavigationService.NavigateAsync("../../StatsPage")).Success)
                        {
                            await NavigationService.NavigateAsync("../StatsPage");
                        }
                    }),
                    Text = "View stats"
                },
                SecondaryAction = new SubscribedActionViewModel()
                {
                    Command = new AsyncCommand(async () => {
                        if (!(await NavigationService.NavigateAsync("../../MapDistancePage")).Success)
                        {
                            await NavigationService.NavigateAsync("../MapDistancePage");
                        }
                    }),
                    Text = "View profile map"
                },
                CloseAction = new SubscribedActionViewModel()
                {
                    Command = new AsyncCommand(async () => {
                        if (!(await NavigationService.NavigateAsync("../../")).Success)
                        {
                            await NavigationService.NavigateAsync("../");
                        }
                    }),
                    Text = "Close"
                }
            };
        }
    }
}
