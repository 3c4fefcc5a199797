/*
 * Lists the regions offered for ground browsing, ordered by their sort order, each wrapped in a
 * row view model that carries its id, name and icon. The list is fetched once per new navigation
 * on a background task and then handed to the bound property on the main thread.
 */
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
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
    /// First step of browsing grounds: the countries (regions), each opening its leagues.
    /// </summary>
    public class GroundsByCountryViewModel : PrismBaseViewModel
    {
        private ObservableCollection<GroundsCountryViewModel> _countries;

        public GroundsByCountryViewModel(INavigationService navigationService, IAnalyticsLoggingService analyticsLoggingService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
        }

        public ObservableCollection<GroundsCountryViewModel> Countries
        {
            get => _countries;
            set => SetProperty(ref _countries, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Loaded once; coming back from a league keeps the list.
            if (parameters.GetNavigationMode() == NavigationMode.New)
                LoadCountries();

            LogScreenView("Browse By Country");
        }

        private void LoadCountries()
        {
            IsLoading = true;
            // Fire-and-forget: OnNavigatedTo returns at once while the spinner shows and the
            // regions load off the UI thread.
            Task.Run(async () =>
            {
                try
                {
                    var regions = await Clubs.Regions();
                    var countries = regions.OrderBy(r => r.SortOrder)
                                           .Select(r => new GroundsCountryViewModel(NavigationService, r.Id, r.Name, r.IconUri))
                                           .ToObservableCollection();

                    // Bound properties are set on the main thread, and the collection is fully
                    // built before that, so the view receives it complete in one assignment.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Countries = countries;
                        IsLoading = false;
                    });
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    // On failure Countries keeps its earlier value, which is null on the first
                    // load, and only the spinner is cleared.
                    Device.BeginInvokeOnMainThread(() => IsLoading = false);
                }
            });
        }
    }
}
