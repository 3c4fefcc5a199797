/*
 * Represents one league entry in a grounds list. Its command navigates to GroundsByClubPage,
 * passing the league's ID and Name as competitionId and competitionName.
 */
using Prism.Mvvm;
using Prism.Navigation;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Partials
{
	public class GroundsLeagueViewModel : BindableBase
    {
        private readonly INavigationService NavigationService;

        private string _name;
		public string Name { get => _name; set => SetProperty(ref _name, value); }

		private int _id;
		public int ID { get => _id; set => SetProperty(ref _id, value); }

		private string _iconUri;
		public string IconUri { get => _iconUri; set => SetProperty(ref _iconUri, value); }

		public ICommand LeagueClickedCommand { get; }
		
		public GroundsLeagueViewModel(INavigationService navigationService, int id, string name, string iconUri)
		{
			NavigationService = navigationService;
			ID = id;
			Name = name;
			IconUri = iconUri;
			LeagueClickedCommand = new AsyncCommand(() => NavigateToClubs());
		}

		private async Task NavigateToClubs()
		{
			var navParams = new NavigationParameters();

            // ID and Name are read when the command runs, so values changed after construction are
            // the ones sent.
            navParams.Add("competitionId", ID);
            navParams.Add("competitionName", Name);

            // The two false arguments are Prism's useModalNavigation and animated, so the page is
            // pushed without a modal and without animation.
            await NavigationService.NavigateAsync("GroundsByClubPage", navParams, false, false);
        }
	}
}
