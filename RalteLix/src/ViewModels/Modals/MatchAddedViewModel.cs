/*
 * Modal shown after a match is added, offering three ways back. Closing plainly returns no
 * parameters. Keeping the ground returns the Ground received on arrival under "ground". Viewing
 * the match returns ViewMatchAction under "switchAction". OnNavigatedTo reads the optional
 * "ground", "switchText" and "switchAction" parameters, so the opener sets the button text and the
 * action that gets echoed back.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;

namespace RalteLix.ViewModels.Modals
{
    public class MatchAddedViewModel : PrismBaseViewModel
    {        
        private string _viewMatchAction;
        /// <summary>
        /// Default button text, kept when the opener passes no "switchText".
        /// </summary>
        private string _viewMatchActionText = "View match in feed";

        public MatchAddedViewModel(IAnalyticsLoggingService analyticsLoggingService
            , INavigationService navigationService
            , IAuthenticationService authentication
            , IUserRegionService userRegions
            , IProfileService profiles
            , IAvatarService avatars
            , IClubDataService clubs
            , IVisitsService visits
            , ITinyMessengerHub messaging)
            : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            AddAnotherMatchCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(CloseDialog);
            AddAnotherMatchForGroundCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(CloseDialogAndKeepGround);
            ViewMatchClickCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(CloseDialogAndRedirect);
        }

        public ICommand AddAnotherMatchCommand { get; }
        public ICommand AddAnotherMatchForGroundCommand { get; }
        public ICommand ViewMatchClickCommand { get; }
        public string ViewMatchActionText
        {
            get => _viewMatchActionText;
            set => SetProperty(ref _viewMatchActionText, value);
        }

        public string ViewMatchAction
        {
            get => _viewMatchAction;
            set => SetProperty(ref _viewMatchAction, value);
        }

        /// <summary>
        /// Returns an empty parameter set, so the opener receives none of the keys this modal can
        /// send back.
        /// </summary>
        private async Task CloseDialog()
        {
            var navParms = new NavigationParameters();

            await NavigationService.GoBackAsync(navParms);
        }

        private async Task CloseDialogAndRedirect()
        {
            var navParms = new NavigationParameters();
            // The action value is echoed back unchanged, and it is null if the opener supplied no
            // "switchAction".
            navParms.Add("switchAction", ViewMatchAction);

            await NavigationService.GoBackAsync(navParms);
        }

        private async Task CloseDialogAndKeepGround()
        {
            var navParms = new NavigationParameters();
            // Ground holds whatever arrived under "ground", or null if nothing did.
            navParms.Add("ground", Ground);

            await NavigationService.GoBackAsync(navParms);
        }

        //To come back from the modal we need one of those results
        public GroundBasic Ground { get; set; }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Each key is optional, and a missing key leaves the property's current value in
            // place, so the defaults survive.
            if (parameters.ContainsKey("ground"))
            {
                Ground = parameters.GetValue<GroundBasic>("ground");
            }

            if (parameters.ContainsKey("switchText"))
            {
                ViewMatchActionText = parameters.GetValue<string>("switchText");
            }

            if (parameters.ContainsKey("switchAction"))
            {
                ViewMatchAction = parameters.GetValue<string>("switchAction");
            }

            // The screen view is logged each time the modal is navigated to.
            LogScreenView("Match Added - Modal", null);
        }
    }
}
