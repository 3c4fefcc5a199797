/*
 * Lists the leagues of one region, ordered by their sort order, each wrapped in a row view model
 * carrying its id, name and icon. A new navigation stores the region's id and name and starts a
 * background fetch, which hands the finished list to the bound property on the main thread. Every
 * arrival, including coming back, logs a screen view tagged with that region.
 */
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TinyMessenger;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// Second step of browsing grounds: the leagues of the country picked, each opening its clubs.
    /// </summary>
    public class GroundsByLeagueViewModel : PrismBaseViewModel
    {
        private ObservableCollection<GroundsLeagueViewModel> _leagues;
        private string _regionName;

        public GroundsByLeagueViewModel(INavigationService navigationService, IAnalyticsLoggingService analyticsLoggingService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
        }

        public int RegionId { get; set; }

        public string RegionName
        {
            get => _regionName;
            set => SetProperty(ref _regionName, value);
        }

        public ObservableCollection<GroundsLeagueViewModel> Leagues
        {
            get => _leagues;
            set => SetProperty(ref _leagues, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The keys GroundsCountryViewModel sends; read and loaded on first arrival only.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // Stored before LoadLeagues starts, since the background task reads RegionId when
                // it runs.
                RegionId = parameters.GetValue<int>("regionId");
                RegionName = parameters.GetValue<string>("regionName");
                LoadLeagues();
            }

            // On back navigation the parameters aren't read again, so the log uses the id and name
            // kept from the first arrival.
            LogScreenView("Browse By League", new Dictionary<string, string>() { { "raltelix_region_name", RegionName }, { "raltelix_region_id", RegionId.ToString() } });
        }

        private void LoadLeagues()
        {
            IsLoading = true;
            Task.Run(async () =>
            {
                try
                {
                    // Requests only the stored region's leagues, and the result is sorted
                    // ascending by SortOrder before wrapping.
                    var competitions = await Clubs.Leagues(RegionId);
                    var leagues = competitions.OrderBy(c => c.SortOrder)
                                              .Select(c => new GroundsLeagueViewModel(NavigationService, c.Id, c.Name, c.IconUri))
                                              .ToObservableCollection();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Leagues = leagues;
                        IsLoading = false;
                    });
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    // A failed fetch leaves Leagues as it was and only clears the spinner.
                    Device.BeginInvokeOnMainThread(() => IsLoading = false);
                }
            });
        }
    }
}
