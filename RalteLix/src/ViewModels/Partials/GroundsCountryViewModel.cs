/*
 * Represents one country or region tile. The constructor stores the tile's id, name and icon, and
 * creates a tap command that opens the grounds-by-league page for that region.
 */
using Prism.Mvvm;
using Prism.Navigation;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Partials
{
    public class GroundsCountryViewModel : BindableBase
    {
        INavigationService NavigationService;

        public GroundsCountryViewModel(INavigationService navigationService, int id, string name, string iconUri)
        {
            NavigationService = navigationService;
            ID = id;
            Name = name;
            IconUri = iconUri;

            CountryClickedCommand = new AsyncCommand(NavigateToLeagues);
        }

        /// <summary>
        /// Reads ID and Name when the tile is tapped, so values set after construction are the ones
        /// sent.
        /// </summary>
        private async Task NavigateToLeagues()
        {
            var p = new NavigationParameters();
            p.Add("regionId", ID);
            p.Add("regionName", Name);
            // In Prism's NavigateAsync overload, the two false arguments mean non-modal navigation
            // without animation.
            await NavigationService.NavigateAsync("GroundsByLeaguePage", p, false, false);
        }

        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private int _id;
        public int ID
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        private string _iconUri;
        public string IconUri
        {
            get => _iconUri;
            set => SetProperty(ref _iconUri, value);
        }

        public ICommand CountryClickedCommand { get; }
    }
}
