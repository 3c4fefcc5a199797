/*
 * Backs the profile settings screen. It loads the current user and subscription state into
 * bindable properties, and its commands open the per-field edit pages, manage or check the
 * subscription, contact support and log out. LoadData fetches the user on a background task and
 * applies each field on the main thread, then asks the entitlements service for pro status and the
 * end date. OnNavigatedTo decides when to reload. A new navigation loads with the spinner.
 * Returning with a refresh or refreshQuiet parameter reloads without it, and refresh also
 * publishes ProfileEditedMessage and shows the passed text as a success toast.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Messages;
using RalteLix.Services.Interfaces;
using Prism.Navigation;
using TinyMessenger;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;

namespace RalteLix.ViewModels.Profile
{
    public class EditProfileViewModel : PrismBaseViewModel
    {
        IEntitlementsService _entitlements;
        IErrorService _toast;
        IUnauthorizedHandler _unauthorizedHandler;
        private string _fullName;
        private string _clubName;
        private string _clubBadgeUri;
        private string _emailAddress;
        private string _homeLocationType;
        private string _distanceMetricType;
        private string _telephone;
        private ImageSource _myPhoto;
        private bool _isEmailVerified;
        private bool _hasClub;
        private ImageSource _profileImage;
        private bool _showBackButton;
        private bool _userIsPro;
        private string _subscriptionEndDate;
        /// <summary>
        /// Default label until a check changes it. CheckForSubscriptionClicked and
        /// WipeSubscriptionClicked set it back to this same text.
        /// </summary>
        private string _subscriptionStatus = "Free with ads";

        public EditProfileViewModel(
            IEntitlementsService entitlements,
            IAnalyticsLoggingService analyticsLoggingService,
            INavigationService navigationService,
            IErrorService toast,
            IAuthenticationService authentication,
            IUserRegionService userRegions,
            IProfileService profiles,
            IAvatarService avatars,
            IClubDataService clubs,
            IVisitsService visits,
            ITinyMessengerHub messaging,
            IUnauthorizedHandler unauthorizedHandler
            ) : base(
            navigationService,
            analyticsLoggingService,
            authentication,
            userRegions,
            profiles,
            avatars,
            clubs,
            visits,
            messaging)
        {
            _entitlements = entitlements;
            _toast = toast;
            _unauthorizedHandler = unauthorizedHandler;
            this.LogoutClicked = new AsyncCommand(this.LogoutButtonClicked);
            this.SelectClubClicked = new AsyncCommand(this.SelectClubButtonClicked);
            this.ChangeImageCommand = new AsyncCommand(this.ChangeImageClicked);
            ChangeEmailClickedCommand = new AsyncCommand(ChangeEmailClicked);
            this.ChangeTelephoneClickedCommand = new AsyncCommand(this.ChangeTelephoneClicked);
            this.ChangeNameClickedCommand = new AsyncCommand(this.ChangeNameClicked);
            this.DeleteAccountClickedCommand = new AsyncCommand(this.DeleteAccountClicked);
            this.ChangeLocationClickedCommand = new AsyncCommand(this.ChangeLocationClicked);
            this.ChangeDistanceMetricClickedCommand = new AsyncCommand(this.ChangeDistanceMetricClicked);
            this.SubscriptionClickedCommand = new AsyncCommand(this.SubscriptionClicked);
            this.CheckForSubscriptionClickedCommand = new AsyncCommand(this.CheckForSubscriptionClicked);
            this.ManageSubscriptionClickedCommand = new AsyncCommand(this.ManageSubscriptionClicked);
            this.SubscriptionIssueClickedCommand = new AsyncCommand(this.SubscriptionIssueClicked);
            this.WipeSubscriptionClickedCommand = new AsyncCommand(this.WipeSubscriptionClicked);
        }

        /// <summary>
        /// Opens the platform email composer with a preset subject and the support recipient. Both
        /// catch blocks swallow the exception, so the command finishes quietly on a device without
        /// email or on any other failure.
        /// </summary>
        private async Task SubscriptionIssueClicked()
        {
            try
            {
                await Email.ComposeAsync(new EmailMessage
                {
                    Subject = "Subscription help",
                    To = new System.Collections.Generic.List<string>
            {
                "hello@appsupport.example",
            }
                });
            }
            catch (FeatureNotSupportedException e)
            {
                // Email is not supported on this device
            }
            catch (Exception ex)
            {
                // Some other exception occurred
            }
        }

        private async Task SubscriptionClicked()
        {
            await NavigationService.NavigateAsync("EditSubscriptionPage");
        }

        private async Task ManageSubscriptionClicked()
        {
            await _entitlements.ManageSubscription();
        }

        /// <summary>
        /// Shows "Checking...", waits two seconds, then restores purchases. Pro status is queried
        /// only when the restore reports success. A pro result loads the end date and sets
        /// UserIsPro; anything else resets the status label.
        /// </summary>
        private async Task CheckForSubscriptionClicked()
        {
            SubscriptionStatus = "Checking...";
            await Task.Delay(2000); //Allow purchase to be spotted

            var getPurchases = await _entitlements.RestorePurchases();
            var purchaseIsTrue = getPurchases.Success;

            if (purchaseIsTrue)
            {
                // purchaseIsTrue is reused. It first holds the restore result and is then
                // overwritten by the pro check, so both must be true to reach the pro branch.
                purchaseIsTrue = await _entitlements.GetIsProUser();
            }
            if (purchaseIsTrue)
            {
                SubscriptionEndDate = await _entitlements.GetSubscriptionEndDateString();
                UserIsPro = true;
            }
            else
            {
                SubscriptionStatus = "Free with ads";
            }
        }

        /// <summary>
        /// After removing the subscription, a full reload with the spinner re-reads UserIsPro from
        /// the entitlements service. The end date is fetched again only if the user is still pro.
        /// </summary>
        private async Task WipeSubscriptionClicked()
        {
            await _entitlements.RemoveSubscription();
            SubscriptionStatus = "Free with ads";
            await LoadData(showIsLoading: true);
        }

        private async Task ChangeDistanceMetricClicked()
        {
            await NavigationService.NavigateAsync("EditDistanceTypePage");
        }

        public bool IsDev
        {
            get
            {
                return false;
            }
        }

        public bool IsManageVisible
        {
            get
            {
                // Compares against the platform name reported by Xamarin.Forms, so this is false
                // only on iOS.
                return Device.RuntimePlatform != "iOS";
            }
        }

        private async Task ChangeLocationClicked()
        {
            await NavigationService.NavigateAsync("EditLocationPage");
        }

        private async Task DeleteAccountClicked()
        {
            await NavigationService.NavigateAsync("DeleteAccountFeedbackPage");
        }

        private async Task ChangeImageClicked()
        {
            await NavigationService.NavigateAsync("EditProfileImagePage");
        }

        private async Task ChangeNameClicked()
        {
            await NavigationService.NavigateAsync("EditNamePage");
        }

        private async Task ChangeTelephoneClicked()
        {
            await NavigationService.NavigateAsync("EditTelephonePage");
        }
        public string FullName
        {
            get { return _fullName; }
            set { this.SetProperty(ref _fullName, value); }
        }
        /// <summary>
        /// Plain auto-property with no change notification. LoadData raises the MyLargePhoto change
        /// itself after setting it.
        /// </summary>
        public string AvatarId { get; set; }
        public string ClubName
        {
            get { return _clubName; }
            set { this.SetProperty(ref _clubName, value); }
        }
        public string SubscriptionStatus
        {
            get { return _subscriptionStatus; }
            set { this.SetProperty(ref _subscriptionStatus, value); }
        }
        public string ClubBadgeUri
        {
            get { return _clubBadgeUri; }
            set { this.SetProperty(ref _clubBadgeUri, value); }
        }
        public string EmailAddress
        {
            get { return _emailAddress; }
            set { this.SetProperty(ref _emailAddress, value); }
        }
        public string HomeLocationType
        {
            get { return _homeLocationType; }
            set { this.SetProperty(ref _homeLocationType, value); }
        }
        public string DistanceMetricType
        {
            get { return _distanceMetricType; }
            set { this.SetProperty(ref _distanceMetricType, value); }
        }
        public string Telephone
        {
            get { return _telephone; }
            set { this.SetProperty(ref _telephone, value); }
        }


        public ICommand VerifyEmailClickedCommand { get; }
        public ICommand SelectImageCommand { get; }
        public ICommand ChangeEmailClickedCommand { get; }
        public ICommand ChangeTelephoneClickedCommand { get; }
        public ICommand ChangeNameClickedCommand { get; }
        public ICommand DeleteAccountClickedCommand { get; }
        public ICommand ChangeLocationClickedCommand { get; }
        public ICommand ChangeDistanceMetricClickedCommand { get; }
        public ICommand SubscriptionClickedCommand { get; }
        public ICommand CheckForSubscriptionClickedCommand { get; }
        public ICommand ManageSubscriptionClickedCommand { get; }
        public AsyncCommand SubscriptionIssueClickedCommand { get; }
        public ICommand WipeSubscriptionClickedCommand { get; }
        public ICommand LogoutClicked { get; }
        public ICommand SelectClubClicked { get; }
        public ICommand ChangeImageCommand { get; }
        /// <summary>
        /// Logs out by raising the user-unauthorized event through the handler. This view model
        /// clears none of its own state.
        /// </summary>
        private async Task LogoutButtonClicked()
        {
            await _unauthorizedHandler.RaiseUserUnauthorized();
        }
        async Task ChangeEmailClicked()
        {
            await NavigationService.NavigateAsync("EditEmailPage");
        }

        public ImageSource MyPhoto
        {
            get { return _myPhoto; }
            set { this.SetProperty(ref _myPhoto, value); }
        }
        /// <summary>
        /// Recomputed from AvatarId on each read, so bindings refresh only when a notification is
        /// raised for this property.
        /// </summary>
        public ImageSource MyLargePhoto => Avatars.LargeProfileImage(AvatarId);

        public bool IsEmailVerified
        {
            get { return _isEmailVerified; }
            set { this.SetProperty(ref _isEmailVerified, value); }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }
        async Task SelectClubButtonClicked()
        {
            await NavigationService.NavigateAsync("EditClubPage");
        }
        public bool HasClub
        {
            get { return _hasClub; }
            set { this.SetProperty(ref _hasClub, value); }
        }
        public ImageSource ProfileImage
        {
            get { return _profileImage; }
            set { this.SetProperty(ref _profileImage, value); }
        }
        public bool ShowBackButton
        {
            get { return _showBackButton; }
            set { this.SetProperty(ref _showBackButton, value); }
        }
        public bool UserIsPro
        {
            get { return _userIsPro; }
            set { this.SetProperty(ref _userIsPro, value); }
        }

        public string SubscriptionEndDate
        {
            get { return _subscriptionEndDate; }
            set { this.SetProperty(ref _subscriptionEndDate, value); }
        }
        /// <summary>
        /// Fetches the user on a pool thread, then applies every field in an async lambda queued on
        /// the main thread. That lambda is not awaited, so the returned task completes once the
        /// work is queued. This happens before the fields, pro status and IsLoading = false are
        /// applied, and exceptions inside the lambda do not reach the returned task.
        /// </summary>
        public async Task LoadData(bool showIsLoading = true)
        {
            IsLoading = showIsLoading;

            await Task.Run(async () =>
            {
                User user = await Authentication.GetUser();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Each field is compared before it is assigned, so values that haven't changed
                    // are not set again.
                    if (user.FullName != FullName)
                    {
                        FullName = user.FullName;
                    }
                    if (user.EmailAddress != EmailAddress)
                    {
                        EmailAddress = user.EmailAddress;
                    }
                  
                    // Null-conditional access means a user without a club sets the badge, and
                    // below the club name, to null.
                    if (user.Club?.BadgeUri != ClubBadgeUri)
                    {
                        ClubBadgeUri = user.Club?.BadgeUri;
                    }
                    if (user.TelephoneNumber != Telephone)
                    {
                        Telephone = user.TelephoneNumber;
                    }

                    if (user.AvatarId != AvatarId)
                    {
                        AvatarId = user.AvatarId;
                    }
                    // Raised every time because MyLargePhoto is derived from AvatarId, and setting
                    // AvatarId notifies nothing.
                    RaisePropertyChanged(nameof(MyLargePhoto));

                    if (user.Club?.Name != ClubName)
                    {
                        ClubName = user.Club?.Name;
                    }
                    // A club counts only when it is present and has a positive Id. For example, a
                    // club object with Id 0 gives HasClub false.
                    var hasClub = user.Club != null && user.Club.Id > 0;
                    if (hasClub != HasClub)
                    {
                        HasClub = hasClub;
                    }
                    if (MyPhoto != Avatars.ProfileImageIfEditing(AvatarId))
                    {
                        MyPhoto = Avatars.ProfileImageIfEditing(AvatarId);
                    }

                    // Any distance type other than Miles is shown as Kilometers.
                    if (user.DistanceType == DistanceTypeEnum.Miles)
                    {
                        DistanceMetricType = "Miles";
                    }
                    else
                    {
                        DistanceMetricType = "Kilometers";
                    }
                    if (user.HomeLocationType == HomeLocationTypeEnum.Ground)
                    {
                        // With no club the name is null, and the label becomes just "'s ground".
                        HomeLocationType = user.Club?.Name + "'s ground";
                    }
                    else if (user.HomeLocationType == HomeLocationTypeEnum.NotSet)
                    {
                        HomeLocationType = "Not set";
                    }
                    else
                    {
                        // Any type other than Ground and NotSet shows the stored location's label,
                        // or null when there is no location.
                        HomeLocationType = user.HomeLocation?.Label;
                    }

                    // A null EmailVerified counts as not verified.
                    IsEmailVerified = user.EmailVerified.HasValue && user.EmailVerified.Value;

                    // Subscription state is read after the profile fields. The end date is fetched
                    // only for pro users, so a non-pro load keeps whatever SubscriptionEndDate
                    // held before.
                    var isPro = await _entitlements.GetIsProUser();
                    UserIsPro = isPro;
                    if (UserIsPro)
                    {
                        var date = await _entitlements.GetSubscriptionEndDateString();
                        SubscriptionEndDate = date;
                    }

                    IsLoading = false;
                });
            });
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // This continuation runs only when LoadData faults. It runs on the captured UI
                // context, clears the spinner and reports the AggregateException to Crashes.
                LoadData(showIsLoading: true).ContinueWith(t =>
                {
                    IsLoading = false;
                    Crashes.TrackError(t.Exception);
                }, System.Threading.CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
            }

            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                if (parameters.ContainsKey("refresh"))
                {
                    // These reloads are not awaited and skip the spinner. The refresh value is the
                    // success text the edit page sent back, for example from the image or
                    // telephone pages, and it is shown as a toast.
                    LoadData(showIsLoading: false);
                    Messaging.PublishAsync(new ProfileEditedMessage());
                    _toast.RaiseSuccess(parameters.GetValue<string>("refresh"));
                }
                if (parameters.ContainsKey("refreshQuiet"))
                {
                    // refreshQuiet reloads without publishing the message or showing a toast.
                    LoadData(showIsLoading: false);
                }
            }

            // Logged on every arrival, whether the navigation is new or back.
            LogScreenView("Edit Profile");
        }
    }
}
