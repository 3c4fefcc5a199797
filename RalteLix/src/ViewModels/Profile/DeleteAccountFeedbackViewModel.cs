/*
 * Backs the screen where a user may give a reason before deleting their account. Sending passes
 * the entered Reason to DeleteAccountPage as the "reason" navigation parameter, skipping opens the
 * same page with no parameters, and back leaves this screen. Each arrival on the page logs a
 * screen view.
 */
using Prism.Navigation;
using RalteLix.Common;
using RalteLix.Services.Interfaces;
using TinyMessenger;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Profile
{
    public class DeleteAccountFeedbackViewModel : PrismBaseViewModel
    {
        private string _reason;
        private bool _showError;
        private string _errorMessage;

        public DeleteAccountFeedbackViewModel(IAnalyticsLoggingService analyticsLoggingService, INavigationService navigationService,
                                          IAuthenticationService authentication, IUserRegionService userRegions,
                                          IProfileService profiles, IAvatarService avatars, IClubDataService clubs,
                                          IVisitsService visits, ITinyMessengerHub messaging, IFeedService feedSvc) 
            : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            // BackClickedCommand is assigned here too, so the back action on this screen runs
            // BackClicked below.
            SendFeedbackClickedCommand = new AsyncCommand(SendFeedbackClicked);
            SkipClickedCommand = new AsyncCommand(SkipClicked);
            BackClickedCommand = new AsyncCommand(BackClicked);

        }

        async Task SendFeedbackClicked()
        {
            // Reason is read when the command runs, so the last entered text is sent; if nothing
            // was entered, the parameter is still added with a null value.
            var navParams = new NavigationParameters() {
                { "reason", Reason }
            };

            await NavigationService.NavigateAsync("DeleteAccountPage", navParams);
        }

        async Task SkipClicked()
        {
            await NavigationService.NavigateAsync("DeleteAccountPage");
        }

        public string Reason { get { return _reason; } set { SetProperty(ref _reason, value); } }

        async Task BackClicked()
        {
            // The relative path "../" removes this page from the stack; if that navigation result
            // is not Success, GoBackAsync is tried as a fallback.
            if(!(await NavigationService.NavigateAsync("../")).Success)
            {
               await NavigationService.GoBackAsync();
            }
        }
    
        public bool ShowError
        {
            get => _showError;
            set => SetProperty(ref _showError, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public ICommand SendFeedbackClickedCommand { get; }
        public ICommand SkipClickedCommand { get; }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            LogScreenView("Delete account feedback");
        }
    }
}
