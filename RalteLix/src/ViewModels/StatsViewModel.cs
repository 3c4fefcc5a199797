/*
 * Shows one season's figures for a user through a TaskLoaderNotifier, which the view watches for
 * its loading, result and empty states. A new navigation picks the user and the current season.
 * Returning from the season picker reloads with the season handed back, and any other return keeps
 * the figures already loaded. Each load asks the analytics service for the span from the start
 * year to the following year. The result is wrapped in a SeasonAnalyticsViewModel together with
 * the signed-in user's home-location and distance settings.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using Sharpnado.TaskLoaderView;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// A user's figures for one season, the current one first. A season starts on 1 August, so
    /// before August the current season is the one that started the year before. Another season is
    /// picked on SeasonSelectionPage, which hands it back as "selectedSeason".
    /// </summary>
    public class StatsViewModel : PrismBaseViewModel, IHasSnapshotViewModel
    {
        private readonly IAnalyticsService _analytics;
        private bool _canGoBack = true;

        public StatsViewModel(IAnalyticsService analytics, IAnalyticsLoggingService analyticsLoggingService, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging)
            : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            _analytics = analytics;
            // Created once here so the view can bind to it before the first Load call.
            Loader = new TaskLoaderNotifier<SeasonAnalyticsViewModel>();
            AddMatchClickedCommand = new AsyncCommand(() => NavigationService.NavigateAsync("AddMatchPage"));
        }

        public TaskLoaderNotifier<SeasonAnalyticsViewModel> Loader { get; }
        public ICommand AddMatchClickedCommand { get; }
        public IHasSnapshotArea SnapshotArea { get; set; }
        public int UserId { get; set; }
        public bool CanGoBack { get => _canGoBack; set => SetProperty(ref _canGoBack, value); }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // Without a userId parameter, the figures shown are the signed-in user's.
                UserId = parameters.ContainsKey("userId") ? parameters.GetValue<int>("userId") : Authentication.CurrentUser.Id;
                var now = DateTime.Now;
                // Month 8 or later keeps this year as the start year, and month 7 or earlier uses
                // the year before. For example, month 3 of year Y loads the season from Y-1 to Y.
                Load(now.Month >= 8 ? now.Year : now.Year - 1);
                LogScreenView("Stats");
            }
            else if (parameters.TryGetValue<SeasonViewModel>("selectedSeason", out var selected) && selected != null)
            {
                Load(selected.Season.StartYear);
            }
        }

        /// <summary>A season with no matches leaves the result empty, which shows the empty view.</summary>
        private void Load(int startYear)
        {
            Loader.Load(async _ =>
            {
                // The end year is always the start year plus one, so start year S asks for S to
                // S+1.
                var stats = await _analytics.SeasonSummary(UserId, startYear, startYear + 1);
                if (stats == null || stats.TotalMatches == 0)
                {
                    return null;
                }

                var user = Authentication.CurrentUser;
                // The second argument is true once the signed-in user has set a home location.
                // These settings come from the signed-in user even when UserId names someone else.
                return new SeasonAnalyticsViewModel(UserId, user.HomeLocationType != HomeLocationTypeEnum.NotSet, user.DistanceType, stats, NavigationService);
            });
        }
    }
}
