/*
 * Configures the Prism application. It registers pages under names for navigation and maps
 * services in the container, then at start-up loads the XAML, registers a component license and
 * navigates to the shell page. Prism calls RegisterTypes during start-up before OnInitialized, so
 * every page name that NavigateAsync uses is already registered by then. RegisterTypes registers
 * pages first, then calls RegisterSingletonView for prebuilt instances and RegisterContainers for
 * interface-to-type mappings. CreateGroundBadgeItemTemplate builds a list cell in code and depends
 * on style and converter keys in the application's resources.
 */
using System;
using Acr.UserDialogs;
using Unity;
using Prism;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;

using RalteLix.Common;
using RalteLix.Common.Models;
using RalteLix.Common.Services.RegistrationServices;
using RalteLix.Common.Services.ApiService;
using RalteLix.Common.Services.UserSessionServices;
using RalteLix.Common.Services.Authentication;
using RalteLix.Common.Services.GeolocationServices;
using RalteLix.Common.Services.Toasts;
using RalteLix.Common.Messages;

using RalteLix.Services.Storage;
using RalteLix.Services.TimeService;
using RalteLix.Services.GeolocationService;
using RalteLix.UI;
using RalteLix.Services.Push;

using RalteLix.Views;
using RalteLix.Views.AuthViews;
using RalteLix.Views.Home;
using RalteLix.Views.MainGrounds;
using RalteLix.ViewModels.Services.NavigationService;
using RalteLix.ViewModels.Services.PermissionService;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Forms;
using Sharpnado.CollectionView;
using Syncfusion.Licensing;


namespace RalteLix
{
    public partial class App : PrismApplication
    {
        #region Private Static Functions

        /// <summary>
        /// Static, so the one value is shared by every App instance and can be read through
        /// RegionManagear without an instance.
        /// </summary>
        private static IRegionManager _regionManager;

        /// <summary>
        /// Gets the region managear.
        /// </summary>
        public static IRegionManager RegionManagear { get => _regionManager; }

        #endregion

        /// <summary>
        /// Chains to the base constructor without a platform initializer, so only RegisterTypes
        /// contributes registrations.
        /// </summary>
        public App()
        {
        }

        /// <summary>
        /// The initializer lets a platform project add its own container registrations next to the
        /// ones made in RegisterTypes.
        /// </summary>
        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        /// <summary>
        /// Declared async void because it overrides a void method. The awaited navigation sits
        /// inside the try, so a navigation failure is caught here instead of escaping the method.
        /// </summary>
        protected override async void OnInitialized()
        {
            // Loading the XAML, registering the license and navigating run in this order, so the
            // application resources and the license exist before the first page is built.
            try
            {
                // Loads the application XAML, including the styles and converter that
                // CreateGroundBadgeItemTemplate reads from Resources; those lookups only succeed
                // after this call.
                InitializeComponent();

                // License Key
                SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

                // Navigate to the main shell
                await NavigationService.NavigateAsync("app:///ShellMainPage");
            }
            catch (Exception ex)
            {
                // The exception is recorded with App Center and then swallowed, so start-up does
                // not rethrow it.
                Crashes.TrackError(ex);
            }

        }


        /// <summary>
        /// Each RegisterForNavigation call keys a page type by its class name through nameof, so
        /// NavigateAsync("Login") resolves the Login page. Renaming a class also changes its
        /// navigation key.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<CademyHomePageNav>(nameof(CademyHomePageNav));
            containerRegistry.RegisterForNavigation<Navigation>(nameof(Navigation));

            containerRegistry.RegisterForNavigation<ShellMainPage>(nameof(ShellMainPage));

            containerRegistry.RegisterForNavigation<HomePageNav>(nameof(HomePageNav));

            containerRegistry.RegisterForNavigation<ShellMainPage>(nameof(ShellMainPage));
            containerRegistry.RegisterForNavigation<Login>(nameof(Login));
            containerRegistry.RegisterForNavigation<Home>(nameof(Home));
            containerRegistry.RegisterForNavigation<CreateGround>(nameof(CreateGround));
            containerRegistry.RegisterForNavigation<AddPlayers>(nameof(AddPlayers));
            containerRegistry.RegisterForNavigation<Waiver>(nameof(Waiver));
            containerRegistry.RegisterForNavigation<PlayerListings>(nameof(PlayerListings));
            containerRegistry.RegisterForNavigation<EditGround>(nameof(EditGround));
            containerRegistry.RegisterForNavigation<SampleBadge>(nameof(SampleBadge));
            containerRegistry.RegisterForNavigation<WebViewContainer>(nameof(WebViewContainer));
            containerRegistry.RegisterForNavigation<News>(nameof(News));
            containerRegistry.RegisterForNavigation<NewsDetails>(nameof(NewsDetails));
            containerRegistry.RegisterForNavigation<MapWithPin>(nameof(MapWithPin));

            // Account pages for password reset, sign-up and code verification are registered under
            // their class names in the same way as the rest.
            containerRegistry.RegisterForNavigation<ForgotPassword>(nameof(ForgotPassword));
            containerRegistry.RegisterForNavigation<Registration>(nameof(Registration));
            containerRegistry.RegisterForNavigation<RegistrationCodeVerification>(nameof(RegistrationCodeVerification));
            containerRegistry.RegisterForNavigation<LookingRecruit>(nameof(LookingRecruit));
            containerRegistry.RegisterForNavigation<LookingRecruitDetails>(nameof(LookingRecruitDetails));
            containerRegistry.RegisterForNavigation<LoginExtended>(nameof(LoginExtended));

            containerRegistry.RegisterForNavigation<MessageNav>(nameof(MessageNav));


            containerRegistry.RegisterForNavigation<ProfileCompletionStart>(nameof(ProfileCompletionStart));

            containerRegistry.RegisterForNavigation<SearchPlayers>(nameof(SearchPlayers));
            containerRegistry.RegisterForNavigation<SearchPlayersTest>(nameof(SearchPlayersTest));
            containerRegistry.RegisterForNavigation<DirarectoryClubListing>(nameof(DirarectoryClubListing));
            containerRegistry.RegisterForNavigation<GroundsInformationGuide>(nameof(GroundsInformationGuide));
            containerRegistry.RegisterForNavigation<RalteLixNav>(nameof(RalteLixNav));

            containerRegistry.RegisterForNavigation<ProfileNav>(nameof(ProfileNav));
            containerRegistry.RegisterForNavigation<TermsAndConditions>(nameof(TermsAndConditions));
            containerRegistry.RegisterForNavigation<ClubListing>(nameof(ClubListing));
            containerRegistry.RegisterForNavigation<MainGroundInformationGuide>(nameof(MainGroundInformationGuide));
            containerRegistry.RegisterForNavigation<StoreUploadPhoto>(nameof(StoreUploadPhoto));
            containerRegistry.RegisterForNavigation<ClubProfileNav>(nameof(ClubProfileNav));
            containerRegistry.RegisterForNavigation<ClubProfileMain>(nameof(ClubProfileMain));
            containerRegistry.RegisterForNavigation<UserMessageDetails>(nameof(UserMessageDetails));
            containerRegistry.RegisterForNavigation<AppReport>(nameof(AppReport));
            containerRegistry.RegisterForNavigation<ClubConversation>(nameof(ClubConversation));
            containerRegistry.RegisterForNavigation<PlayerMainGroundInformationGuide>(nameof(PlayerMainGroundInformationGuide));
            containerRegistry.RegisterForNavigation<CreateModifyMainGround>(nameof(CreateModifyMainGround));
            containerRegistry.RegisterForNavigation<LandingPage>(nameof(LandingPage));
            containerRegistry.RegisterForNavigation<Notifications>(nameof(Notifications));
            containerRegistry.RegisterForNavigation<DuePayment>(nameof(DuePayment));
            containerRegistry.RegisterForNavigation<SettingsNav>(nameof(SettingsNav));

            // The prebuilt instances in RegisterSingletonView are registered before the type
            // mappings in RegisterContainers.
            RegisterSingletonView(containerRegistry);

            RegisterContainers(containerRegistry);
        }

        /// <summary>
        /// Registers the services.
        /// </summary>
        /// <param name="containerRegistry"></param>
        void RegisterContainers(IContainerRegistry containerRegistry)
        {
            // Register maps the interface to a transient type, so the container builds a new
            // ApiService on each resolve.
            containerRegistry.Register<IApiService, ApiService>();

            //Services
            containerRegistry.Register<IStorageService, StorageService>();

            containerRegistry.Register<ITimeService, TimeService>();
            // The typeof overload gives the same kind of transient mapping as the generic Register
            // form above.
            containerRegistry.Register(typeof(ISettingsDataStorageService), typeof(SettingsDataStorageService));
            containerRegistry.Register(typeof(IDataStorageService), typeof(DataStorageService));
            // RegisterSingleton makes the container create one SessionService and hand that same
            // instance to every consumer.
            containerRegistry.RegisterSingleton(typeof(ISessionService), typeof(SessionService));
            containerRegistry.Register(typeof(IRegistrationService), typeof(RegistrationService));
            containerRegistry.Register(typeof(IAuthenticationService), typeof(AuthenticationService));
            containerRegistry.RegisterSingleton(typeof(IUserDetailsSyncService), typeof(UserDetailsSyncService));

            // This mapping is made on every platform, but the class is only constructed when
            // something resolves the interface.
            containerRegistry.Register<IPushNotificationIOS, PushNotificationIOS>();
        }

        /// <summary>
        /// Register the singleton view.
        /// </summary>
        private void RegisterSingletonView(IContainerRegistry containerRegistry)
        {
            // A failure here is recorded and swallowed, so RegisterTypes still goes on to
            // RegisterContainers.
            try
            {
                // Init Singlenton
                ViewModelLocator.Init(this.Container);

                // These instances are created with new instead of by the container, so their
                // constructors receive no injected dependencies. The navigation singleton gets an
                // INavigationService that is resolved from the container while registration is
                // still running.
                containerRegistry.RegisterInstance<ISessionService>(new SessionService());
                containerRegistry.RegisterInstance<IUserDetailsSyncService>(new UserDetailsSyncService());
                // This resolves a navigation service from the container and passes
                // it to the singleton.
                containerRegistry.RegisterInstance<INavigationServiceSingleton>(new NavigationServiceSingleton(this.Container.Resolve<INavigationService>()));
                // The shared UserDialogs instance is passed in for any prompts the permission
                // service shows.
                containerRegistry.RegisterInstance<ILocalPermissionsService>(new LocalPermissionsService(UserDialogs.Instance));
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Creates the item template that shows a ground's badge, name, state and club.
        /// </summary>
        internal DataTemplate CreateGroundBadgeItemTemplate()
        {
            // The factory runs once for each cell the list creates, so each cell gets its own
            // views, and its bindings resolve against that cell's item as BindingContext.
            return new DataTemplate(() =>
            {
                // One row 40 units high with a 30-unit badge column. The text column takes the
                // rest of the width. For example, a 360-unit-wide cell leaves 360 − 40 padding −
                // 30 − 15 spacing = 275 units for text.
                var grid = new Grid
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(20, 0, 20, 0),
                    Margin = new Thickness(0),
                    RowSpacing = 0,
                    ColumnSpacing = 15
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var tapGesture = new TapGestureRecognizer();
                // The tap binds to ClickedCommand on the item itself, so each row invokes its own
                // item's command and not one on the page.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "ClickedCommand");
                grid.GestureRecognizers.Add(tapGesture);

                // DownsampleToViewSize decodes the SVG at the 30×30 requested size instead of at
                // its native size.
                var badgeImage = new SvgCachedImage
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30,
                    HeightRequest = 30,
                    DownsampleToViewSize = true
                };
                Grid.SetColumn(badgeImage, 0);
                // The badge source comes from the item's BadgeUri property.
                badgeImage.SetBinding(CachedImage.SourceProperty, "BadgeUri");
                grid.Children.Add(badgeImage);

                var textStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 0
                };
                Grid.SetColumn(textStack, 1);

                var groundNameLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    Style = (Style)Resources["NormalPrimaryTextBlack"]
                };
                groundNameLabel.SetBinding(Label.TextProperty, "GroundName");
                textStack.Children.Add(groundNameLabel);

                var statusSpan = new Span
                {
                    Style = (Style)Resources["NormalPrimaryTextBlackSpan"]
                };
                // The boolean GroundIsActive is turned into display text by the bToSConverter
                // resource. It shares one label with the club name.
                statusSpan.SetBinding(Span.TextProperty, new Binding("GroundIsActive", converter: (IValueConverter)Resources["bToSConverter"]));

                var clubSpan = new Span
                {
                    Style = (Style)Resources["NormalPrimaryTextBlackSpan"],
                    FontAttributes = FontAttributes.Bold
                };
                clubSpan.SetBinding(Span.TextProperty, "ClubName");

                // The status span goes in first, so the converted status text appears directly
                // before the bold club name in the same label.
                var formattedText = new FormattedString();
                formattedText.Spans.Add(statusSpan);
                formattedText.Spans.Add(clubSpan);

                var clubLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FormattedText = formattedText
                };
                textStack.Children.Add(clubLabel);

                // The text stack goes into the grid's second column, as set by Grid.SetColumn
                // above.
                grid.Children.Add(textStack);

                // The grid becomes the cell's root view, and the tap gesture on it covers both the
                // badge and the text.
                return grid;
            });
        }

    }
}
