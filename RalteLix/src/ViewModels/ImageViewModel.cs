/*
 * Holds one photo address passed in on navigation for a view to display, and logs the screen on
 * each arrival.
 */
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using TinyMessenger;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// One photo, given by its address under "imageSource".
    /// </summary>
    public class ImageViewModel : PrismBaseViewModel
    {
        private string _imageSource;

        public ImageViewModel(
            IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
        }

        public string ImageSource
        {
            get => _imageSource;
            set => SetProperty(ref _imageSource, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("imageSource"))
            {
                // Without the key, ImageSource keeps its previous value, which is null on the
                // first arrival.
                ImageSource = parameters.GetValue<string>("imageSource");
            }

            // Nothing is fetched here, so the loading state ends as soon as the address is read.
            IsLoading = false;
            LogScreenView("Image");
        }
    }
}
