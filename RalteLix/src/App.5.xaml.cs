/*
 * Sets up and starts the Xamarin.Forms app through Prism. Prism calls RegisterTypes before
 * OnInitialized, so the feature flags, Syncfusion license, MonkeyCache Barrel and App Center are
 * set up, and the base pages registered for navigation, before any startup work runs.
 * OnInitialized logs device details, makes sure an app user exists, loads settings on the main
 * thread, then navigates to the welcome flyout page. The nested template class builds, in code, a
 * grid for one match: its date, each club's badge and name, and each side's goals.
 */
using Acr.UserDialogs;
using FFImageLoading.Svg.Forms;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MonkeyCache;
using MonkeyCache.SQLite;
using RalteLix.Business.Config;
using RalteLix.Business.DB;
using RalteLix.CloudMessaging;
using RalteLix.Common.Managers;
using RalteLix.Constants;
using RalteLix.Helpers;
using RalteLix.Navigation;
using RalteLix.Services.Base;
using RalteLix.ViewModels;
using RalteLix.ViewModels.Base;
using RalteLix.Views;
using RalteLix.Views.Base;
using Prism.Unity;
using Prism.Navigation;
using Syncfusion.Licensing;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Ioc;
using RalteLix.Services;
using Xamarin.Forms.Internals;

namespace RalteLix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        /// <summary>
        /// The initializer is handed to Prism so each platform can register its own services; it
        /// defaults to null when none is given.
        /// </summary>
        public App(IPlatformInitializer initializer = null) : base(initializer) { }
        protected override async void OnInitialized()
        {
            // This must run first so that resources declared in XAML exist before anything reads
            // Application.Current.Resources, as the template styles do.
            InitializeComponent();
            AppEnviromentLogging();
            // The awaited lambda completes once the user is created and settings are loaded, so
            // navigation below starts only after that.
            try
            {
                // Any failure in user creation or settings loading is logged and reported to App
                // Center, not rethrown, so the navigation below still runs.
                await Device.InvokeOnMainThreadAsync(() => MockDataLoader());
            }
            catch (Exception ex)
            {
                Logger.WriteLine($"App.OnInitialized: {ex}");
                Crashes.TrackError(ex);
            }
            // The page name is resolved against the names registered in RegisterTypes.
            await NavigationService.NavigateAsync(ApplicationPageNames.WelcomeFlyoutDetailPage);
        }

        private async Task MockDataLoader()
        {
            // An id of 0 counts as no stored user, so a user is created before settings load; on
            // later starts the id is nonzero and creation is skipped.
            if (UserManagerService.GetAppUserId() == 0)
                await UserManagerService.CreateNewAppUser();

            SettingsDBService.LoadData();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            #region Configuration

            // The flags are set here, before any page is created, so controls that use these
            // experimental features are enabled when they are built.
            Device.SetFlags(new[]
                { "CollectionView_Experimental", "Shapes_Experimental", "Brush_Experimental" });

            SyncfusionLicenseProvider.RegisterLicense(AppConstants.SYNCFUSION_LICENSE);
            
            // MonkeyCache needs ApplicationId set before Barrel.Current is first read, because the
            // cache location is derived from it.
            Barrel.ApplicationId = AppConstants.GetApplicationId();
            Barrel.Current.SecretKey = AppConstants.GetSecretKey();

            // The log level is set before Start so that App Center's own startup output is also
            // logged.
            AppCenter.LogLevel = LogLevel.Verbose;
            // The per-platform keys are joined into one "ios=...;android=..." string, and only
            // Analytics and Crashes are started; Crashes.TrackError in OnInitialized depends on
            // this call.
            AppCenter.Start("ios=" + AppConstants.APPCENTER_IOS_KEY + ";" +
                            "android=" + AppConstants.APPCENTER_ANDROID_KEY,
                typeof(Analytics), typeof(Crashes));

            #endregion

            // Each page is registered under its class name, which is the key NavigateAsync uses;
            // where a view model is given, Prism binds that type instead of finding one by naming
            // convention, and several pages share BaseContentViewModel.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<BaseFlyoutPage>();
            containerRegistry.RegisterForNavigation<BaseContentPage, BaseContentViewModel>();
            containerRegistry.RegisterForNavigation<BaseFlyoutItemPage, BaseFlyoutItemViewModel>();
            containerRegistry.RegisterForNavigation<BaseFlyoutDetailPage>();
            containerRegistry.RegisterForNavigation<BaseContentDetailPage, BaseContentViewModel>();
            containerRegistry.RegisterForNavigation<BaseModalContentPage, BaseContentViewModel>();
            containerRegistry.RegisterForNavigation<BaseTabbedPage, BaseTabbedViewModel>();
            containerRegistry.RegisterForNavigation<BaseTabbedDetailPage>();
            containerRegistry.RegisterForNavigation<BaseModalTabbedDetailPage>();

            // This runs after all page registrations, at the end of container setup.
            RegisterGlobalNavigationObserver(containerRegistry);
        }

        protected override void OnSleep()
        {
            Logger.WriteLine($"App.OnSleep");
        }

        protected override void OnResume()
        {
            Logger.WriteLine($"App.OnResume");
        }

        #region AppLogging
        /// <summary>
        /// Writes the model, platform, type, name, display density and display size to the log once
        /// at startup.
        /// </summary>
        public void AppEnviromentLogging()
        {
            Logger.WriteLine($"Device Model: {Xamarin.Essentials.DeviceInfo.Model}");
            Logger.WriteLine($"Device Platform: {Xamarin.Essentials.DeviceInfo.Platform}");
            Logger.WriteLine($"Device DeviceType: {Xamarin.Essentials.DeviceInfo.DeviceType}");
            Logger.WriteLine($"Device Name: {Xamarin.Essentials.DeviceInfo.Name}");
            Logger.WriteLine($"Device ScaleFactor: {Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density}");
            Logger.WriteLine($"Device Resolution: {Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width}Hx{Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height}W");
        }
        #endregion

        #region Templates
        /// <summary>
        /// The grid has three 20-unit rows and one Auto row. Row 0 holds the date across both
        /// columns, and rows 1 and 2 hold the home and away club rows in column 0 with their goals
        /// in column 1. The Auto row gets no child.
        /// </summary>
        private sealed class MatchItemTemplate
        {
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    RowSpacing = 5,
                    ColumnSpacing = 0,
                    Padding = new Thickness(0, 10, 0, 10),
                    BackgroundColor = Color.White
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = 20 });
                grid.RowDefinitions.Add(new RowDefinition { Height = 20 });
                grid.RowDefinitions.Add(new RowDefinition { Height = 20 });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var tapGesture = new TapGestureRecognizer();
                // The binding resolves against each item's binding context, so a tap anywhere on
                // the grid runs that item's ViewDetailsClickedCommand.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "ViewDetailsClickedCommand");
                grid.GestureRecognizers.Add(tapGesture);

                var dateLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumnSpan(dateLabel, 2);
                // No row is set, so the date sits in row 0; the format gives a two-digit day, the
                // full month name and a four-digit year.
                dateLabel.SetBinding(Label.TextProperty, "Date", stringFormat: "{0:dd MMMM, yyyy}");
                grid.Children.Add(dateLabel);

                grid.Children.Add(CreateGoalsLabel(1, "HomeTeamGoals"));
                grid.Children.Add(CreateGoalsLabel(2, "AwayTeamGoals"));

                grid.Children.Add(CreateClubRow(1, "ClubHome.BadgeUri", "ClubHome.Name"));
                grid.Children.Add(CreateClubRow(2, "ClubVisiting.BadgeUri", "ClubVisiting.Name"));

                return grid;
            }

            /// <summary>
            /// The label goes in the right-hand Auto column, so its width follows the goal text;
            /// the style is looked up by key from the application resources and is cast to Style.
            /// </summary>
            private static Label CreateGoalsLabel(int row, string goalsPath)
            {
                var goalsLabel = new Label
                {
                    Margin = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)Application.Current.Resources["NormalPrimaryTextBlack"],
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(goalsLabel, 1);
                Grid.SetRow(goalsLabel, row);
                goalsLabel.SetBinding(Label.TextProperty, goalsPath);
                return goalsLabel;
            }

            /// <summary>
            /// The badge is fixed at 20 by 20 to match the row height, and DownsampleToViewSize
            /// decodes the SVG at that size rather than at its native size.
            /// </summary>
            private static StackLayout CreateClubRow(int row, string badgePath, string namePath)
            {
                var clubRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(clubRow, row);

                var badgeImage = new SvgCachedImage
                {
                    Margin = new Thickness(0),
                    WidthRequest = 20,
                    HeightRequest = 20,
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true
                };
                badgeImage.SetBinding(SvgCachedImage.SourceProperty, badgePath);
                clubRow.Children.Add(badgeImage);

                var nameLabel = new Label
                {
                    Margin = new Thickness(0),
                    Style = (Style)Application.Current.Resources["GroundAttributeValue"],
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                nameLabel.SetBinding(Label.TextProperty, namePath);
                clubRow.Children.Add(nameLabel);

                return clubRow;
            }
        }
        #endregion
    }
}
