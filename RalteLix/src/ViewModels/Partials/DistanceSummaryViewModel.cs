/*
 * Converts a user's two travel totals from metres to whole miles once, at construction, and opens
 * the distance map for UserId when tapped.
 */
using Prism.Navigation;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// The distances a user has travelled, to matches and to grounds, in whole miles. Tapping it
    /// opens the user's distance map.
    /// </summary>
    public class DistanceSummaryViewModel
    {
        private const double MetersPerMile = 1609.344;
        private readonly INavigationService _navigationService;

        public DistanceSummaryViewModel(double matchesMeters, double groundsMeters, INavigationService navigationService)
        {
            _navigationService = navigationService;
            // The cast truncates toward zero: 3218 m is about 1.9996 miles and shows as 1.
            MatchesDistance = (int)(matchesMeters / MetersPerMile);
            GroundsDistance = (int)(groundsMeters / MetersPerMile);
            ClickedCommand = new AsyncCommand(Clicked);
        }

        private async Task Clicked()
        {
            var p = new NavigationParameters();
            p.Add("userId", UserId);
            await _navigationService.NavigateAsync("MapDistancePage", p);
        }

        /// <summary>
        /// The constructor does not set it, so callers must assign it before the command runs, or
        /// the map opens for id 0.
        /// </summary>
        public int UserId { get; set; }

        public int MatchesDistance { get; }

        public int GroundsDistance { get; }

        public string IconUri => "icon_stadium.svg";

        public ICommand ClickedCommand { get; }
    }
}
