/*
 * Sets up the Prism application and decides the first screen. RegisterTypes registers the services
 * as singletons and pairs each page with its view model. OnInitialized then loads XAML,
 * initializes third-party controls and resolves the authentication service. A signed-in user lands
 * on the tabbed MainPage built from APP_INITIALIZATION_URL, and anyone else lands on IntroPage.
 * RedirectToLogout uses the lastLoggedOut field to open the logout page at most once per minute.
 * OnStart starts App Center.
 */
using System;
using System.Threading.Tasks;
using RalteLix.Common.Communication;
using RalteLix.Services;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels;
using RalteLix.ViewModels.Modals;
using RalteLix.ViewModels.Onboarding;
using RalteLix.ViewModels.Profile;
using RalteLix.ViewModels.Subscription;
using RalteLix.Views;
using RalteLix.Views.Modals;
using RalteLix.Views.Onboarding;
using RalteLix.Views.Profile;
using RalteLix.Views.Subscription;
using TinyMessenger;
using Microsoft.Extensions.Caching.Memory;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace RalteLix
{
    /// <summary>
    /// App entry point
    /// </summary>
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Each createTab becomes one tab of MainPage, in this order; the NavigationPage| prefix
        /// wraps that tab in its own navigation stack.
        /// </summary>
        public const string APP_INITIALIZATION_URL = "/MainPage?" +
                    "createTab=ProfilePage&" +
                    "createTab=NavigationPage|AddGroundsPage&" +
                    "createTab=NavigationPage|AddMatchPage&" +
                    "createTab=RankingPage&" +
                    "createTab=FeedPage";

        /// <summary>
        /// Null until RedirectToLogout first accepts a redirect. After that it holds the local time
        /// of the most recent accepted redirect, and later calls measure their 60-second window
        /// from it.
        /// </summary>
        private DateTime? lastLoggedOut;

        /// <summary>
        /// Chains to the initializer constructor with null, so both construction paths go through
        /// the same base setup.
        /// </summary>
        public App()
#pragma warning disable CS0618
            : this(null)
#pragma warning restore CS0618
        {
        }

        /// <summary>
        /// As a field initializer this runs before the base constructor, so the instance already
        /// exists when RegisterTypes hands it to the container. Every screen then shares this one
        /// cache object.
        /// </summary>
        IMemoryCache memoryCache = new MemoryCache(new MemoryCacheOptions());
        /// <inheritdoc />
        public App(IPlatformInitializer initializer) : base(initializer) { }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        protected override async void OnInitialized()
        {
            // Loads the XAML resources before any page is built by the navigation below.
            InitializeComponent();
            
            // Must run before any Sharpnado collection view is built.
            Sharpnado.CollectionView.Initializer.Initialize(true, false);

            // Runs before navigation creates the first page, so any Syncfusion control on those
            // pages is created after the license is registered.
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            // Records the current app version and build in Xamarin.Essentials preferences.
            // VersionTracking queries made later in this run, such as first-launch checks, depend
            // on this call.
            VersionTracking.Track();

            // A signed-in user goes straight to the tabs; anyone else starts at the intro screen.
            if (Container.Resolve<IAuthenticationService>().CurrentUser != null)
            {
                // The leading slash makes this an absolute URI, so MainPage replaces the root page
                // and its tabs are created from the query string.
                await NavigationService.NavigateAsync(APP_INITIALIZATION_URL);
            }
            else
            {
                // Also absolute, so IntroPage becomes the root instead of being pushed on top of
                // another page.
                await NavigationService.NavigateAsync("/IntroPage");
            }
        }

        /// <summary>
        /// Services are singletons, so the visits batch and the signed-in user are shared by every
        /// screen. Pages are paired with their view models explicitly, as their names don't
        /// follow Prism's convention.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // RegisterInstance hands the container the object already built in the field, so every
            // IMemoryCache resolve gets that object and not a new cache.
            containerRegistry.RegisterInstance<IMemoryCache>(memoryCache);
            containerRegistry.RegisterSingleton<ITinyMessengerHub, TinyMessengerHub>();
            containerRegistry.RegisterSingleton<ILogger, AppCenterLogger>();
            containerRegistry.RegisterSingleton<ICacheService, CacheService>();
            containerRegistry.RegisterSingleton<IErrorService, ErrorService>();
            containerRegistry.RegisterSingleton<INetworkService, NetworkService>();
            // AuthStorageService is registered here under its concrete type and again on the next
            // line under IAuthStorage, so it can be resolved by either.
            containerRegistry.RegisterSingleton<AuthStorageService>();
            containerRegistry.RegisterSingleton<IAuthStorage, AuthStorageService>();
            containerRegistry.RegisterSingleton<ISessionManager, SessionManager>();
            containerRegistry.RegisterSingleton<IUnauthorizedHandler, UnauthorizedHandler>();
            containerRegistry.RegisterSingleton<IApiClientFactory, ApiClientFactory>();
            // OnInitialized resolves this registration to read CurrentUser. Because RegisterTypes
            // runs before OnInitialized, the registration is already in place at that point.
            containerRegistry.RegisterSingleton<IAuthenticationService, AuthenticationService>();
            containerRegistry.RegisterSingleton<IAnalyticsLoggingService, AnalyticsLoggingService>();
            containerRegistry.RegisterSingleton<IAvatarService, AvatarService>();
            containerRegistry.RegisterSingleton<IVisitsService, VisitsService>();
            containerRegistry.RegisterSingleton<IClubDataService, ClubDataService>();
            containerRegistry.RegisterSingleton<IProfileService, ProfileService>();
            containerRegistry.RegisterSingleton<IUserRegionService, UserRegionService>();
            containerRegistry.RegisterSingleton<IReviewsService, ReviewsService>();
            containerRegistry.RegisterSingleton<IFollowsService, FollowsService>();
            containerRegistry.RegisterSingleton<IFavouritesService, FavouritesService>();
            containerRegistry.RegisterSingleton<IFeedService, FeedService>();
            containerRegistry.RegisterSingleton<IContactsService, ContactsService>();
            containerRegistry.RegisterSingleton<IEntitlementsSettings, EntitlementsSettings>();
            containerRegistry.RegisterSingleton<IEntitlementsService, EntitlementsService>();
            containerRegistry.RegisterSingleton<IAnalyticsService, AnalyticsService>();
            containerRegistry.RegisterSingleton<IAchievementsService, AchievementsService>();
            containerRegistry.RegisterSingleton<IExportService, ExportService>();

            // Needed for the NavigationPage| segments in APP_INITIALIZATION_URL. Without it, the
            // grounds and match tabs could not be wrapped in their own stacks.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            // Registered without a view model because it is the tabbed host named at the start of
            // APP_INITIALIZATION_URL.
            containerRegistry.RegisterForNavigation<MainPage>();
            // The start page used when no user is signed in.
            containerRegistry.RegisterForNavigation<IntroPage, IntroViewModel>();

            // Sign-in and registration
            containerRegistry.RegisterForNavigation<LoginByEmailPage, LoginByEmailViewModel>();
            containerRegistry.RegisterForNavigation<LoginPage, LoginViewModel>();
            containerRegistry.RegisterForNavigation<LoginConfirmPage, LoginConfirmViewModel>();
            containerRegistry.RegisterForNavigation<RegisterPage, RegisterViewModel>();
            containerRegistry.RegisterForNavigation<RegionSelectionPage, RegionSelectionViewModel>();
            containerRegistry.RegisterForNavigation<RegisterByEmailConfirmPage, RegisterByEmailConfirmViewModel>();
            containerRegistry.RegisterForNavigation<RegisterConfirmPage, RegisterConfirmViewModel>();
            containerRegistry.RegisterForNavigation<RegisterSuccessPage, RegisterSuccessViewModel>();
            containerRegistry.RegisterForNavigation<FindClubPage, FindClubViewModel>();
            containerRegistry.RegisterForNavigation<VerifyEmailPage, VerifyEmailViewModel>();
            // RedirectToLogout navigates by this registered name, so renaming the page breaks that
            // redirect.
            containerRegistry.RegisterForNavigation<LogoutPage, LogoutViewModel>();

            // Grounds
            containerRegistry.RegisterForNavigation<AddGroundsPage, AddGroundsViewModel>();
            containerRegistry.RegisterForNavigation<GroundsByCountryPage, GroundsByCountryViewModel>();
            containerRegistry.RegisterForNavigation<GroundsByLeaguePage, GroundsByLeagueViewModel>();
            containerRegistry.RegisterForNavigation<GroundsByClubPage, GroundsByClubViewModel>();
            containerRegistry.RegisterForNavigation<GroundsBySearchPage, GroundsBySearchViewModel>();
            containerRegistry.RegisterForNavigation<GroundsByAdvancedSearchPage, GroundsByAdvancedSearchViewModel>();
            containerRegistry.RegisterForNavigation<ClubsNearbyPage, ClubsNearbyViewModel>();
            containerRegistry.RegisterForNavigation<GroundOverviewPage, GroundOverviewViewModel>();
            containerRegistry.RegisterForNavigation<FavouritesPage, FavouritesViewModel>();

            // Matches
            containerRegistry.RegisterForNavigation<AddMatchPage, AddMatchViewModel>();
            containerRegistry.RegisterForNavigation<EditMatchPage, EditMatchViewModel>();
            containerRegistry.RegisterForNavigation<MatchDetailsPage, MatchDetailsViewModel>();
            containerRegistry.RegisterForNavigation<MatchesPage, MatchesViewModel>();
            containerRegistry.RegisterForNavigation<ImagesPage, ImagesViewModel>();
            containerRegistry.RegisterForNavigation<ImagePage, ImageViewModel>();
            containerRegistry.RegisterForNavigation<GroundSelectionPage, GroundSelectionViewModel>();
            containerRegistry.RegisterForNavigation<ClubSelectionPage, ClubSelectionViewModel>();
            containerRegistry.RegisterForNavigation<MatchAddedPage, MatchAddedViewModel>();

            // Reviews
            containerRegistry.RegisterForNavigation<AddReviewPage, AddReviewViewModel>();
            containerRegistry.RegisterForNavigation<EditReviewPage, EditReviewViewModel>();
            containerRegistry.RegisterForNavigation<ReviewsPage, ReviewsViewModel>();

            // Feed
            containerRegistry.RegisterForNavigation<FeedPage, FeedViewModel>();
            containerRegistry.RegisterForNavigation<CommentPage, CommentViewModel>();
            containerRegistry.RegisterForNavigation<LikesPage, LikesViewModel>();
            containerRegistry.RegisterForNavigation<NotificationsPage, NotificationsViewModel>();
            containerRegistry.RegisterForNavigation<StatusUpdatePage, StatusUpdateViewModel>();

            // Friends and ranking
            containerRegistry.RegisterForNavigation<RankingPage, RankingViewModel>();
            containerRegistry.RegisterForNavigation<FollowsPage, FollowsViewModel>();
            // The page and view model names differ, so navigating to "AddFriendsPage" creates a
            // ContactsViewModel. The pairing only holds because it is stated here.
            containerRegistry.RegisterForNavigation<AddFriendsPage, ContactsViewModel>();

            // Profile
            containerRegistry.RegisterForNavigation<ProfilePage, ProfileViewModel>();
            containerRegistry.RegisterForNavigation<GroundsPage, GroundsViewModel>();
            containerRegistry.RegisterForNavigation<ToursPage, ToursViewModel>();
            containerRegistry.RegisterForNavigation<ProgressPage, ProgressViewModel>();
            containerRegistry.RegisterForNavigation<ProgressDetailPage, ProgressDetailViewModel>();
            containerRegistry.RegisterForNavigation<MapDistancePage, MapDistanceViewModel>();
            containerRegistry.RegisterForNavigation<SeasonSelectionPage, SeasonSelectionViewModel>();
            containerRegistry.RegisterForNavigation<AnalyticsPage, AnalyticsViewModel>();
            containerRegistry.RegisterForNavigation<StatsPage, StatsViewModel>();
            containerRegistry.RegisterForNavigation<ExportPage, ExportViewModel>();

            // Profile editing and subscription
            containerRegistry.RegisterForNavigation<EditProfilePage, EditProfileViewModel>();
            containerRegistry.RegisterForNavigation<EditNamePage, EditNameViewModel>();
            containerRegistry.RegisterForNavigation<EditEmailPage, EditEmailViewModel>();
            containerRegistry.RegisterForNavigation<EditContactFieldVerifyPage, EditContactFieldVerifyViewModel>();
            containerRegistry.RegisterForNavigation<EditTelephonePage, EditTelephoneViewModel>();
            containerRegistry.RegisterForNavigation<EditTelephoneVerifyPage, EditTelephoneVerifyViewModel>();
            containerRegistry.RegisterForNavigation<EditProfileImagePage, EditProfileImageViewModel>();
            containerRegistry.RegisterForNavigation<EditClubPage, EditClubViewModel>();
            containerRegistry.RegisterForNavigation<EditLocationPage, EditLocationViewModel>();
            containerRegistry.RegisterForNavigation<EditDistanceTypePage, EditDistanceTypeViewModel>();
            containerRegistry.RegisterForNavigation<DeleteAccountFeedbackPage, DeleteAccountFeedbackViewModel>();
            containerRegistry.RegisterForNavigation<DeleteAccountPage, DeleteAccountViewModel>();
            containerRegistry.RegisterForNavigation<EditSubscriptionPage, EditSubscriptionViewModel>();
            containerRegistry.RegisterForNavigation<SubscribedPage, SubscribedViewModel>();
        }

        /// <summary>
        /// Returns without navigating when the previous accepted redirect was under 60 seconds ago.
        /// Otherwise it stamps the current time and opens LogoutPage. For example, a call at
        /// 10:00:00 navigates. A call at 10:00:30 measures 30 seconds, which is below 60, so it
        /// returns. A call at 10:01:05 measures 65 seconds from the stamp and navigates again.
        /// </summary>
        public async Task RedirectToLogout()
        {
            // On the first call the field is null, so the cast in the window check only runs once
            // a time has been stored.
            if (lastLoggedOut != null)
            {
                // Redirects within 60 seconds of the previous one are dropped, so a burst of
                // failed calls opens the logout page once. The check uses local time, so a clock
                // change can shorten or lengthen the window.
                if (DateTime.Now.Subtract((DateTime)lastLoggedOut).TotalSeconds < 60) return;
            }

            // The time is stored before navigating, so a second call arriving while this
            // navigation is awaited is already suppressed.
            lastLoggedOut = DateTime.Now;

            // No leading slash, so this is relative navigation from the current page rather than a
            // root replacement like the URIs in OnInitialized.
            await NavigationService.NavigateAsync("LogoutPage");
        }
        /// <summary>
        /// Xamarin.Forms calls OnStart after the application has been constructed, and Prism runs
        /// OnInitialized during that construction. App Center is therefore started after the
        /// startup navigation has begun.
        /// </summary>
        protected override void OnStart()
        {
            // The string carries one app secret per platform, each entry written as
            // platform=secret and ended with a semicolon. Analytics and Crashes are the App Center
            // services started here.
            AppCenter.Start(
                "android=YOUR_APPCENTER_ANDROID_SECRET;" +
                "ios=YOUR_APPCENTER_IOS_SECRET;",
                typeof(Analytics),
                typeof(Crashes));
        }
    }
}
