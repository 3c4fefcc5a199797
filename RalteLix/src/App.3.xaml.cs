/*
 * Sets up the Prism application: it registers the app's pages and view models for navigation and,
 * on start, turns on App Center analytics and crash reporting, sets the MonkeyCache Barrel id and
 * the default thread cultures, and opens the first page. After a one-second wait it registers the
 * device for notifications, but only when the needed settings are present. LoadDataTemplate builds
 * a list-row template in code. Each row shows a badge, a ground name and a status-plus-club line,
 * all bound to properties of the row's item.
 */
using Acr.UserDialogs;
using FFImageLoading.Svg.Forms;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MonkeyCache.SQLite;
using RalteLix.Common;
using RalteLix.Common.Models;
using RalteLix.Core;
using RalteLix.Core.Models.Global;
using RalteLix.Resx;
using RalteLix.Views;
using Plugin.InAppBilling;
using Prism.Ioc;
using Prism.Unity;
using Syncfusion.Licensing;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix
{
    public partial class App : PrismApplication
    {

        /// <summary>
        /// The optional platform initializer goes to the Prism base so that platform projects can
        /// add their own registrations. It is null when none is supplied.
        /// </summary>
        public App(
            IPlatformInitializer init = null)
            : base(init)
        {

        }

        /// <summary>
        /// Prism runs this after RegisterTypes has filled the container, so every navigation key
        /// used below is already registered.
        /// </summary>
        protected override async void OnInitialized()
        {
            // This loads the XAML resources. LoadDataTemplate later reads styles and a converter
            // from App.Current.Resources by key, so those keys must be defined there.
            InitializeComponent();

            /*App center*/
            AppCenter.Start(AppCenterSettings.Android, typeof(Analytics), typeof(Crashes));


            //Barrel
            Barrel.ApplicationId = "com.grounds.RalteLix";

            InitializeSvgCache();

            //Invariant culture
            CultureInfo.DefaultThreadCurrentCulture = CultureInfoApp.InvariantCulture;
            // With the line above, this makes threads that have no culture of their own use
            // CultureInfoApp.InvariantCulture for both formatting and resource lookup.
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfoApp.InvariantCulture;

            // The path builds a NavigationPage with RalteLixPage as its root, so both names need
            // the registrations made in RegisterTypes.
            await NavigationService.NavigateAsync("NavigationPage/RalteLixPage");

            try
            {
                // If reading the version throws, the exception is caught and AppVersion keeps its
                // earlier value.
                AppVersion = VersionTracking.CurrentVersion;
            }
            catch
            {

            }

            // The notification registration below starts one second after the first navigation has
            // completed.
            await Task.Delay(1000);
            SetNotificationHubs();
        }
        /// <summary>
        /// Registration only happens when MyCurrentMyID, MonkeyNotificationSrtToken and DeviceID
        /// are all non-empty. Any exception, including one from the API call, is caught, so the
        /// returned task always completes without a fault.
        /// </summary>
        public static async Task SetNotificationHubs()
        {
            try
            {
                if (!string.IsNullOrEmpty(Settings.Current.MyCurrentMyID)
                    && !string.IsNullOrEmpty(Settings.Current.MonkeyNotificationSrtToken)
                    && !string.IsNullOrEmpty(Settings.Current.DeviceID))
                {
                    var result = await ApiServiceNotifications.CreateRegistrationNotifications(Settings.Current.DeviceID, Settings.Current.MyCurrentMyID);
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Each RegisterForNavigation call makes the page's type name usable as a navigation key.
        /// Where a view model is given, it is paired explicitly with that page. NavigationPage and
        /// RalteLixPage are registered without one and fall back to Prism's naming convention.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<RalteLixPage>();
            containerRegistry.RegisterForNavigation<NewsDetailsPage, NewsDetailsPageViewModel>();

            containerRegistry.RegisterForNavigation<StatisticsPage, StatisticsPageViewModel>();

            containerRegistry.RegisterForNavigation<CompetitionsPage, CompetitionsPageViewModel>();
            containerRegistry.RegisterForNavigation<AllClubsPage, AllClubsPageViewModel>();

            containerRegistry.RegisterForNavigation<GameViewPage, GameViewPageViewModel>();
            containerRegistry.RegisterForNavigation<SitMapPage, SitMapPageViewModel>();
            containerRegistry.RegisterForNavigation<BuyTicketsPage, BuyTicketsPageViewModel>();
            containerRegistry.RegisterForNavigation<LiveMatchesListPage, LiveMatchesListPageViewModel>();

            containerRegistry.RegisterForNavigation<ProfilePage, ProfilePageViewModel>();
            containerRegistry.RegisterForNavigation<MyTeamPage, MyTeamPageViewModel>();
            containerRegistry.RegisterForNavigation<MessagesPage, MessagesPageViewModel>();
            containerRegistry.RegisterForNavigation<ChatPage, ChatPageViewModel>();

            containerRegistry.RegisterForNavigation<SettingsPage, SettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<NotificationSettingsPage, NotificationSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<HelpPage, HelpPageViewModel>();
            containerRegistry.RegisterForNavigation<TermsPage, TermsPageViewModel>();
            containerRegistry.RegisterForNavigation<PrivacyPage, PrivacyPageViewModel>();
            containerRegistry.RegisterForNavigation<GoPremiumPage, GoPremiumPageViewModel>();



            containerRegistry.RegisterForNavigation<FilterPage, FilterPageViewModel>();
            containerRegistry.RegisterForNavigation<FilterPopup, FilterPopupViewModel>();



            containerRegistry.RegisterForNavigation<ActiveCompetitionFilterPage, ActiveCompetitionFilterPageViewModel>();
        }


        /// <summary>
        /// The factory runs once for each item the template is applied to. Its bindings resolve
        /// against that item, which must expose BadgeUri, GroundName, GroundIsActive, ClubName and
        /// ClickedCommand.
        /// </summary>
        public DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // The grid has three rows (auto, star, fixed 20) and two columns (30 wide, star),
                // with 15 units between the columns. Nothing is placed in the third row, so it
                // stays as a 20-unit strip at the bottom.
                var grid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Auto)
                        },
                        new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Star)
                        },
                         new RowDefinition
                        {
                            Height=new GridLength(20)
                        }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition
                        {
                            Width = new GridLength(30)
                        },

                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        }
                    },
                    ColumnSpacing=15,
                    RowSpacing=0,
                    Padding=new Thickness(0),
                    Margin=new Thickness(0),
                    BackgroundColor=Color.White
                };
                var tapGesture = new TapGestureRecognizer();
                // The tap gesture sits on the whole grid, so a tap anywhere in the row runs the
                // item's ClickedCommand.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ClickedCommand"));
                grid.GestureRecognizers.Add(tapGesture);
                var BannerImage = new SvgCachedImage
                {
                    Margin = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    WidthRequest = 30,
                    HeightRequest = 30,
                };
                BannerImage.SetBinding(SvgCachedImage.SourceProperty, new Binding("BadgeUri"));
                // The arguments are left, right, top and bottom, with right and bottom exclusive.
                // Here 0,1,0,2 places the badge in column 0 across rows 0 and 1, beside both text
                // lines.
                grid.Children.Add(BannerImage, 0, 1, 0, 2);
                var GroundName = new Label
                {
                    Style = (Style)App.Current.Resources["NormalPrimaryTextBlack"],
                    Margin = new Thickness(0),
                    VerticalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.Bold
                };
                GroundName.SetBinding(Label.TextProperty, new Binding("GroundName"));

                // The ground name goes in column 1, row 0. Its auto height sets the height of the
                // first row.
                grid.Children.Add(GroundName, 1, 0);
                var activeSpan = new Span
                {
                    Style = (Style)App.Current.Resources["NormalPrimaryTextBlackSpan"]
                };
                // The bToSConverter resource turns GroundIsActive into the text of this span. The
                // span comes before the bold club name in the same label.
                activeSpan.SetBinding(Span.TextProperty, new Binding("GroundIsActive", converter: (IValueConverter)App.Current.Resources["bToSConverter"]));
                var clubSpan = new Span
                {
                    Style = (Style)App.Current.Resources["NormalPrimaryTextBlackSpan"],
                    FontAttributes = FontAttributes.Bold
                };
                clubSpan.SetBinding(Span.TextProperty, new Binding("ClubName"));
                var GroundLocation = new Label
                {
                    Margin = new Thickness(0),
                    VerticalOptions = LayoutOptions.Start,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            activeSpan,
                            clubSpan
                        }
                    }
                };
                // The status and club line fills column 1, row 1, under the ground name.
                grid.Children.Add(GroundLocation, 1, 1);
                // Each call of the factory builds a new grid, so rows never share view instances.
                return grid;
            });

        }
    }
}
