/*
 * Shows the current user's match statistics: totals, most-watched club, a per-year history and an
 * achievement summary. On the first open, OnNavigatedTo awaits LoadData. LoadData fetches the
 * summary and the92 data one after the other on a worker thread, then copies them into bindable
 * properties on the UI thread. If either fetch throws, the properties keep their previous values
 * and only the loading flag is cleared.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Prism.Common;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    public class AnalyticsViewModel : PrismBaseViewModel
    {
        private readonly IAnalyticsService _analytics;
        private int _totalMatches;
        private int _totalGoals;
        private int _totalClubsSeen;
        private ClubViewModel _mostWatchedClub;
        private List<DataPoint> _matchHistory;
        /// <summary>
        /// Wraps the second analytics result together with the navigation service and the user id.
        /// </summary>
        private AchievementSummaryViewModel _the92;

        public AnalyticsViewModel(
            IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
            IAnalyticsService analytics,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging,
            IFeedService feedSvc)
             : base(
                  navigationService,
                  analyticsLoggingService,
                  authentication,
                  userRegions,
                  profiles,
                  avatars,
                  clubs,
                  visits,
                  messaging)
        {
            _analytics = analytics;
        }

        public int TotalMatches
        {
            get { return _totalMatches; }
            set { SetProperty(ref _totalMatches, value); }
        }

        public int TotalGoals
        {
            get { return _totalGoals; }
            set { SetProperty(ref _totalGoals, value); }
        }

        public int TotalClubsSeen
        {
            get { return _totalClubsSeen; }
            set { SetProperty(ref _totalClubsSeen, value); }
        }

        public ClubViewModel MostWatchedClub
        {
            get { return _mostWatchedClub; }
            set { SetProperty(ref _mostWatchedClub, value); }
        }

        public List<DataPoint> MatchHistory
        {
            get { return _matchHistory; }
            set { SetProperty(ref _matchHistory, value); }
        }

        public AchievementSummaryViewModel The92
        {
            get { return _the92; }
            set { SetProperty(ref _the92, value); }
        }

        /// <summary>
        /// IsLoading stays true until the UI-thread block finishes; it is cleared there on success,
        /// or in the catch on failure.
        /// </summary>
        public async Task LoadData()
        {
            IsLoading = true;
            await Task.Run(async () =>
            {
                try
                {
                    // Both calls use the signed-in user's id, and the second starts only after the
                    // first completes.
                    var stats = await _analytics.MatchesSummary(Authentication.CurrentUser.Id);
                    var the92 = await _analytics.The92(Authentication.CurrentUser.Id);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MatchHistory = stats.MatchesByYear;
                        TotalMatches = stats.TotalMatches;
                        TotalGoals = stats.TotalGoalsSeen;
                        TotalClubsSeen = stats.TotalClubs;
                        The92 = new AchievementSummaryViewModel(the92, NavigationService, Authentication.CurrentUser.Id);

                        // When MostWatched is null, MostWatchedClub keeps whatever value it had
                        // before.
                        if (stats.MostWatched != null)
                        {
                            MostWatchedClub = new ClubViewModel(
                                Messaging,
                                Visits,
                                Authentication.CurrentUser.Id,
                                stats.MostWatched);
                        }

                        IsLoading = false;
                        return;
                    });
                }
                catch
                {
                    IsLoading = false;
                    return;
                }
            });
        }

        /// <summary>
        /// Declared async void because it overrides a synchronous hook. Only a new navigation
        /// triggers loading, so returning from another page shows the data already loaded.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                await LoadData();
            }
        }
    }
}
