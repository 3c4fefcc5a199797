using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Partials
{
    /// <summary>
    /// One ground in a list: its name, the club it is home to and that club's badge. Tapping it
    /// opens the ground's overview.
    /// </summary>
    public class GroundSummaryViewModel : BindableBase
    {
        private readonly INavigationService _navigationService;

        public GroundSummaryViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            ClickedCommand = new AsyncCommand(Clicked);
        }

        private async Task Clicked()
        {
            var p = new NavigationParameters();
            p.Add("groundId", GroundId);
            p.Add("clubId", ClubId);
            await _navigationService.NavigateAsync("GroundOverviewPage", p);
        }

        public int GroundId { get; set; }

        public string GroundName { get; set; }

        public bool GroundIsActive { get; set; }

        public int ClubId { get; set; }

        public string ClubName { get; set; }

        public Uri BadgeUri { get; set; }

        public ICommand ClickedCommand { get; }
    }
}
