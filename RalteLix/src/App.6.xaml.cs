/*
 * Startup and navigation setup for a Prism application. The constructor shows a splash page, and
 * RegisterTypes pairs each page with its view model. SetCurrentGround reads the stored club and
 * competition ids through the settings service. If that competition's cached data file exists, it
 * loads tables and fixtures through the football data service. Otherwise it asks whether to
 * download, runs UpdateHomeGroundData behind a loading page, and installs a navigation page that
 * SetMainPage then configures. A code-built data template for a latest-result row is also defined
 * here.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RalteLix.Views;
using RalteLix.Services.FootballDataManager;
using RalteLix.Services.SettingsManager;
using Xamarin.Essentials;
using System.IO;
using RalteLix.Models.Common;
using RalteLix.Services;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Models;
using RalteLix.Resources;
using Prism.Unity;
using Prism.Ioc;
using RalteLix.ViewModels;
using RalteLix.Services.TeamSquads;
using Syncfusion.Data.Extensions;
using RalteLix.Controls;
using System.Runtime.CompilerServices;
using Microsoft.AppCenter.Crashes;
using FFImageLoading.Svg.Forms;

namespace RalteLix
{
    [XamlFilePath("App.xaml")]
    public partial class App : PrismApplication
    {
        #region Fields

        private ISettingsService _settingsService;

        private IFootballDataService _FootballDataService;
        private IMapsService _mapsService;

        /// <summary>
        /// Starts false and can only be changed inside App.
        /// </summary>
        public bool IsNotConnectionListEventHooked { get; private set; } = false;

        #endregion

        #region Constructor
        public App()
        {
            // Loads App.xaml, which fills the Resources dictionary that the template styles below
            // look up by key.
            InitializeComponent();

            // The splash page stays as MainPage until SetCurrentGround or other code replaces it.
            MainPage = new SplashScreen();
        }
        #endregion

        #region Configure
        protected override async void OnInitialized()
        {
            // The returned task is discarded, so OnInitialized returns without waiting for
            // RegisterServices to finish.
            _ = RegisterServices();

        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Each registration maps a page type to the view model Prism creates and binds when
            // navigating to that page.
            containerRegistry.RegisterForNavigation<MainPage, MainPageViewModel>();
            containerRegistry.RegisterForNavigation<TeamSquadDetailsPage, TeamSquadDetailsViewModel>();
            containerRegistry.RegisterForNavigation<ClubDetailsPage, ClubDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<SettingsPage, SettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<MyAccountPage, MyAccountPageViewModel>();
            containerRegistry.RegisterForNavigation<SignInPage, SignInPageViewModel>();
            containerRegistry.RegisterForNavigation<PrivacyPolicyPage, PrivacyPolicyPageViewModel>();
            containerRegistry.RegisterForNavigation<AllEventsPage, AllEventsPageViewModel>();
            containerRegistry.RegisterForNavigation<FixtureFiltersPage, FixtureFiltersPageViewModel>();
            containerRegistry.RegisterForNavigation<FixtureDetailsPage, FixtureDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<RefereesPage, RefereeDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<ThisWeekendFixturesPage, ThisWeekendFixturesPageViewModel>();
            containerRegistry.RegisterForNavigation<TableFiltersPage, TableFiltersPageViewModel>();
            containerRegistry.RegisterForNavigation<TableDetailsPage, TableDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<TermsAndConditionsPage, TermsAndConditionsPageViewModel>();
            containerRegistry.RegisterForNavigation<FavouritesPage, FavouritesPageViewModel>();
            containerRegistry.RegisterForNavigation<AppUsagePage, AppUsagePageViewModel>();
            containerRegistry.RegisterForNavigation<LatestResultFiltersPage, LatestResultFiltersPageViewModel>();
            containerRegistry.RegisterForNavigation<ClubsPage, ClubsPageViewModel>();
        }

        public void SetMainPage()
        {
            // Views.MainPage is qualified because App's own MainPage property has the same name.
            // The cast chain yields null while MainPage is still the splash or loading page, or is
            // not a NavigationPage rooted at Views.MainPage.
            var mainPage = (MainPage as NavigationPage)?.RootPage as Views.MainPage;

            if (mainPage == null)
                return;

            // Segment order is fixtures, tables, clubs, so index 0 below selects fixtures.
            mainPage.SegmentedControl.SegmentedControlItemSource = new List<string> { $"{Strings.FixturesLabel}", $"{Strings.TablesLabel}", $"{Strings.Clubs}" };

            mainPage.SelectedSegment = 0;
        }
        #endregion

        #region Methods
        /// <summary>
        /// async void, so callers cannot await completion. Every exception is caught below and
        /// reported to App Center instead of propagating.
        /// </summary>
        public async void SetCurrentGround()
        {
            try
            {
                var clubId = await _settingsService.GetSettingsValue<string>("ClubHomeId");
                var competitionId = await _settingsService.GetSettingsValue<int>("CompetitionId");

                // The cache file is per competition: a competitionId of 12 gives
                // "{CacheDir}/12_{AllCompDataFile}".
                var allCompDataPath = $"{Constants.CacheDir}/{competitionId}_{Constants.AllCompDataFile}";

                if(File.Exists(allCompDataPath))
                {
                    await _FootballDataService.ReadAllCompetitionTablesFileAsync(competitionId);

                    // A missing club id is read as "0", meaning no home club, and fixture loading
                    // is skipped. A non-numeric id makes int.Parse throw, which lands in the catch
                    // block.
                    if(int.Parse(clubId ?? "0") != 0)
                    {
                        await _FootballDataService.ReadAllCompetitionFixturesFileAsync(competitionId, int.Parse(clubId));

                        await _FootballDataService.ReadFixturesFileAsync();
                    }

                }
                else
                {                
                    // Returns true when the user taps Yes, false for No.
                    var status = await App.Current.MainPage.DisplayAlert("Updating",
                        AppResources.AllCompDataDownloadPrompt, AppResources.Yes, AppResources.No);

                    if(status)
                    {
                        // The loading page covers the wait for the download.
                        MainPage = new LoadingPage();

                        await UpdateHomeGroundData();

                        // A fresh navigation page replaces the loading page. SetMainPage must run
                        // after this line, because it only configures a MainPage that is the root
                        // of a NavigationPage.
                        MainPage = new NavigationPage(new MainPage());

                        SetMainPage();
                    }
                    else
                    {
                        // Declining skips the download but ends on the same navigation page as the
                        // Yes branch.
                        MainPage = new NavigationPage(new MainPage());

                        SetMainPage();
                    }
                }
            }
            catch(Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        
        /// <summary>       
        /// Data submitter for asynchronous data calls
        /// </summary>
        /// <returns>no return</returns>
        public async Task UpdateHomeGroundData()
        {
            // Reads the same club and competition ids as SetCurrentGround, plus the season id.
            try
            {
                var clubId = await _settingsService.GetSettingsValue<string>("ClubHomeId");
                var competitionId = await _settingsService.GetSettingsValue<int>("CompetitionId");
                var seasonId = await _settingsService.GetSettingsValue<int>("SeasonId");

                // A new UpdateDataService is built on each call and shares the app's football data
                // service.
                var uds = new UpdateDataService(_FootballDataService);

                // A null club id is passed as 0, as in SetCurrentGround.
                await uds.TestUpdate(competitionId, seasonId, int.Parse(clubId ?? "0"));
            }
            catch(Exception e)
            {
                // Errors are reported and swallowed, so SetCurrentGround still moves on to the
                // main page after a failed download.
                Crashes.TrackError(e);
            }
        }
        #endregion

        #region Templates
        /// <summary>
        /// The factory lambda runs once per item, and each binding path resolves against that item.
        /// Layout: row 0 holds the date. Rows 1 and 2 hold home and visiting clubs in the star
        /// column and their goals in the 50-unit column. Row 3 holds a separator. The Resources
        /// indexer throws if a style key is absent.
        /// </summary>
        private DataTemplate CreateLatestResultTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 5,
                    ColumnSpacing = 0,
                    Padding = new Thickness(20, 15, 20, 0),
                    BackgroundColor = Color.White
                };

                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(16) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                var tapGesture = new TapGestureRecognizer();
                // The command is bound on the item itself, so each item must expose
                // ViewDetailsClickedCommand for a tap on the row to do anything.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "ViewDetailsClickedCommand");
                grid.GestureRecognizers.Add(tapGesture);

                var dateLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                // No row is set, so the label sits in row 0, spanning both columns and
                // right-aligned.
                Grid.SetColumnSpan(dateLabel, 2);
                // The format gives a two-digit day, the full month name, a comma and a four-digit
                // year, for example "05 March, 2023".
                dateLabel.SetBinding(Label.TextProperty, new Binding("Date", stringFormat: "{0:dd MMMM, yyyy}"));
                grid.Children.Add(dateLabel);

                var homeGoalsLabel = new Label
                {
                    Margin = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)Resources["NormalPrimaryTextBlack"],
                    HorizontalOptions = LayoutOptions.End
                };
                // Column 1 is the fixed 50-unit column, so goals line up on the right beside each
                // club name.
                Grid.SetColumn(homeGoalsLabel, 1);
                Grid.SetRow(homeGoalsLabel, 1);
                homeGoalsLabel.SetBinding(Label.TextProperty, "HomeTeamGoals");
                grid.Children.Add(homeGoalsLabel);

                var awayGoalsLabel = new Label
                {
                    Margin = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)Resources["NormalPrimaryTextBlack"],
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(awayGoalsLabel, 1);
                Grid.SetRow(awayGoalsLabel, 2);
                awayGoalsLabel.SetBinding(Label.TextProperty, "AwayTeamGoals");
                grid.Children.Add(awayGoalsLabel);

                // No column is set, so the badge and name go in column 0, the star column that
                // takes the remaining width.
                var homeClubLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(homeClubLayout, 1);

                // A 20x20 request matches the 20-unit row height. DownsampleToViewSize decodes the
                // SVG at that size rather than at full size.
                var homeBadge = new SvgCachedImage
                {
                    Margin = new Thickness(0),
                    WidthRequest = 20,
                    HeightRequest = 20,
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true
                };
                // The badge source comes from the home club's BadgeUri, so an item whose ClubHome
                // is null shows no badge or name.
                homeBadge.SetBinding(SvgCachedImage.SourceProperty, "ClubHome.BadgeUri");
                homeClubLayout.Children.Add(homeBadge);

                var homeNameLabel = new Label
                {
                    Margin = new Thickness(0),
                    Style = (Style)Resources["GroundAttributeValue"],
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                homeNameLabel.SetBinding(Label.TextProperty, "ClubHome.Name");
                homeClubLayout.Children.Add(homeNameLabel);
                grid.Children.Add(homeClubLayout);

                var visitingClubLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(visitingClubLayout, 2);

                var visitingBadge = new SvgCachedImage
                {
                    Margin = new Thickness(0),
                    WidthRequest = 20,
                    HeightRequest = 20,
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true
                };
                // Same binding pattern as the home badge, but reading ClubVisiting.
                visitingBadge.SetBinding(SvgCachedImage.SourceProperty, "ClubVisiting.BadgeUri");
                visitingClubLayout.Children.Add(visitingBadge);

                var visitingNameLabel = new Label
                {
                    Margin = new Thickness(0),
                    Style = (Style)Resources["GroundAttributeValue"],
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                visitingNameLabel.SetBinding(Label.TextProperty, "ClubVisiting.Name");
                visitingClubLayout.Children.Add(visitingNameLabel);
                grid.Children.Add(visitingClubLayout);

                // The 15-unit top margin pushes the 1-unit line toward the bottom of the 16-unit
                // row, separating consecutive results.
                var separator = new BoxView
                {
                    Margin = new Thickness(0, 15, 0, 0),
                    HeightRequest = 1,
                    BackgroundColor = Color.WhiteSmoke
                };
                Grid.SetRow(separator, 3);
                Grid.SetColumnSpan(separator, 2);
                grid.Children.Add(separator);

                return grid;
            });
        }
        #endregion

    }
}
