/*
 * Shows the subscription product's details from the entitlements service and runs the purchase
 * when the user taps the button. IsBusy is raised for the whole purchase call. The result's
 * Success flag alone decides between moving to SubscribedPage and showing an error toast.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using RalteLix.Common.Communication;
using RalteLix.Services.Interfaces;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;

namespace RalteLix.ViewModels.Subscription
{
    /// <summary>
    /// Offers the yearly subscription at the store's price. A completed purchase goes on to the
    /// thank-you screen; anything else leaves the user where they were, with a message.
    /// </summary>
    public class EditSubscriptionViewModel : PrismBaseViewModel
    {
        private IEntitlementsService _entitlements;
        private IErrorService _toast;
        private string _productDetails;

        public EditSubscriptionViewModel(IAnalyticsLoggingService analyticsLoggingService, INavigationService navigationService, IErrorService toast,
                                         IAuthenticationService authentication, IUserRegionService userRegions, IEntitlementsService entitlements,
                                         IProfileService profiles, IAvatarService avatars, IClubDataService clubs,
                                         IVisitsService visits, ITinyMessengerHub messaging)
            : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            _toast = toast;
            _entitlements = entitlements;
            PurchaseClickedCommand = new AsyncCommand(PurchaseClicked);
        }

        public ICommand PurchaseClickedCommand { get; }

        /// <summary>
        /// The store's product line, "Name (id) - price"; empty when the store can't be reached.
        /// </summary>
        public string ProductDetails
        {
            get => _productDetails;
            set => SetProperty(ref _productDetails, value);
        }

        private async Task PurchaseClicked()
        {
            IsBusy = true;
            var result = await _entitlements.PurchaseSubscription();
            // IsBusy is cleared once the purchase call returns, whatever its outcome.
            IsBusy = false;

            if (result.Success)
            {
                await NavigationService.NavigateAsync("SubscribedPage");
            }
            else
            {
                _toast.RaiseError("Your subscription was not purchased");
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Product details are fetched only on a new navigation, so returning from another page
            // keeps the details already shown.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // LoadData is not awaited, and ProductDetails fills in once the store replies.
                LoadData();
            }

            // The screen view is logged on every arrival, including returns from other pages.
            LogScreenView("Subscribe");
        }

        public async Task LoadData()
        {
            ProductDetails = await _entitlements.GetProductDetails();
        }
    }
}
