/*
 * Builds the season summary screen from one SeasonStats object. The constructor does all the work:
 * it decides whether the season is current, turns the photos into at most three tiles, formats the
 * distance in the chosen unit, ranks the top clubs, sets the section visibility flags, and creates
 * one map pin per mapped visit with the map centred on the last one. Most count properties read
 * straight through to the stored stats, so they never change after construction. Each command
 * navigates to another page, passing the season start year and user id where that page takes them.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using Prism.Navigation;
using Syncfusion.DataSource.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalteLix.ViewModels.Partials
{
    public class SeasonAnalyticsViewModel : Prism.Mvvm.BindableBase
    {
        private SeasonStats _seasonStats;
        private List<DataPoint> _matchHistory;
        /// <summary>
        /// The Show flags start true, but the constructor overwrites every one of them from the
        /// stats and the showDistance argument.
        /// </summary>
        private bool _showClubStatsSection = true;
        private bool _isCurrentSeason = true;
        private readonly int _userId;
        private readonly INavigationService _navigation;
        private readonly System.Collections.ObjectModel.ObservableCollection<MapLocationViewModel> _locations;
        public int TotalPins { get; set; }
        public ClubViewModel Club { get; set; }
        public System.Windows.Input.ICommand SelectClickedCommand { get; set; }
        private bool _showDistanceStatsSection = true;
        private bool _showReviewsStatsSection = true;
        private bool _shoTopClubsStatsSection = true;

        public SeasonAnalyticsViewModel(int userId,
            bool showDistance,
            DistanceTypeEnum distanceType,
            SeasonStats s,
            INavigationService navigation)
        {
            // The season counts as current from 1 August of its start year, local time, until 1 August of the next year.
            // For example, a season starting in 2023 is current from 2023-08-01.
            var seasonStartDate = new DateTime(s.Season.StartYear, 8, 1);
            IsCurrentSeason = DateTime.Now >= seasonStartDate && DateTime.Now < seasonStartDate.AddYears(1);
            _userId = userId;
            _navigation = navigation;
            MatchHistory = s?.MatchesPerMonth;
            _seasonStats = s;
            // Club stays null when the season has no club, and ShowClubStatsSection is set from
            // the same test further down.
            Club = s.Club != null ? new ClubViewModel(s.Club) : null;

            SelectClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(SelectClicked);

            var photosCount = s.Photos?.Count() ?? 0;

            // There are always three photo tiles when there is at least one photo: exactly three
            // become Display tiles, more than three keep the first three and turn the third into a
            // ShowMore tile, and one or two are padded with Empty tiles. With no photos no branch
            // runs and Photos stays null.
            if (photosCount == 3)
            {
                Photos = s.Photos?.Select(p => new PhotoPlaceholderViewModel
                {
                    Photo = Xamarin.Forms.ImageSource.FromUri(new Uri(p.Uri)),
                    Type = PhotoPlaceholderType.Display
                }).ToList() ?? new List<PhotoPlaceholderViewModel>();
            }
            else if (photosCount > 3)
            {
                Photos = s.Photos?.Take(3)
                                .Select(p => new PhotoPlaceholderViewModel
                                            {
                                                Photo = Xamarin.Forms.ImageSource.FromUri(new Uri(p.Uri)),
                                                Type = PhotoPlaceholderType.Display
                                            }).ToList() ?? new List<PhotoPlaceholderViewModel>();

                Photos.Last().Type = PhotoPlaceholderType.ShowMore;
                // MoreImagesCount holds the total number of photos, not the number hidden; with
                // seven photos the third tile shows 7.
                Photos.Last().MoreImagesCount = s.Photos.Count();
            }
            else if (photosCount > 0)
            {
                var displayed = s.Photos.Count();
                // For example, one photo leaves numEmpty at 2, giving one Display tile followed by
                // two Empty tiles.
                var numEmpty = 3 - displayed;
                Photos = s.Photos.Select(p => new PhotoPlaceholderViewModel
                                                {
                                                    Photo = Xamarin.Forms.ImageSource.FromUri(new Uri(p.Uri)),
                                                    Type = PhotoPlaceholderType.Display
                                                })
                                .Union
                                    (
                                        Enumerable.Range(1, numEmpty)
                                        .Select(p => new PhotoPlaceholderViewModel
                                                        {
                                                            Type = PhotoPlaceholderType.Empty
                                                        })
                                    ?? new List<PhotoPlaceholderViewModel>()
                                    )
                                .ToList();
            }

            // Miles is the only unit with its own branch; Kilometers and any other value fall to
            // the default and show kilometres.
            switch (distanceType)
            {
                case DistanceTypeEnum.Miles:
                    // The n0 format adds group separators and no decimals, for example 1,234
                    // miles.
                    TotalDistanceTravelledLabel = $"{ConvertToMiles(_seasonStats.TotalDistanceTravelled):n0} miles"; break;
                case DistanceTypeEnum.Kilometers:
                default:
                    TotalDistanceTravelledLabel = $"{ConvertToKilometers(_seasonStats.TotalDistanceTravelled):n0} km"; break;
            }



            // Rank is the one-based position in the order Items arrive in, so the ranking follows
            // whatever order the stats supply; a missing TopViewedClubs or Items gives an empty
            // list.
            TopClubs = s.TopViewedClubs?.Items?
                                        .Select((vc, i) => new ViewedClub
                                                            {
                                                                Count = vc.Count,
                                                                Item = vc.Item,
                                                                Rank = i + 1
                                                            })
                                        .ToList() ?? new List<ViewedClub>();

            // Visibility depends on ItemsTotal rather than on how many items were turned into
            // TopClubs.
            ShowTopClubsStatsSection = s.TopViewedClubs != null && s.TopViewedClubs.ItemsTotal > 0;

            ShowClubStatsSection = s.Club != null;

            // Reviews are shown only when at least one review exists; zero hides the section.
            ShowReviewsStatsSection = s.TotalReviews > 0;

            ShowDistanceStatsSection = showDistance;

            //Map

            _locations = new System.Collections.ObjectModel.ObservableCollection<MapLocationViewModel>();

            // Each visit becomes a pin with an empty title and label; visits whose Type is exactly
            // "Current" get the current tint, and every other type gets the historic tint.
            _seasonStats.MappedVisits.ForEach(p =>
            {
                _locations.Add(new MapLocationViewModel("",
                                                ""
                                                , p.Type == "Current" ? ColourConstants.CURRENT_GROUND_TINT : ColourConstants.HISTORIC_GROUND_TINT
                                                , new Xamarin.Forms.BetterMaps.Position(p.Lat, p.Long)));
            });





            // The map centres on the last mapped visit, or on the default position when the
            // season has none.
            var lastConfirmedVisit = _seasonStats
                                                .MappedVisits
                                                .Select(mp => new Xamarin.Forms.BetterMaps.Position(mp.Lat, mp.Long))
                                                .LastOrDefault();

            // TotalPins is a plain property computed once, so it does not follow later changes to
            // the collection.
            TotalPins = _locations.Count();
            // The span shows a 500 mile radius around the centre chosen above.
            MapSpanSource = Xamarin.Forms.BetterMaps.MapSpan.FromCenterAndRadius(lastConfirmedVisit,
                                                                                Xamarin.Forms.BetterMaps.Distance.FromMiles(500));


            
            ViewSeasonMatchesClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(NavigateToMatches);
           

            ViewSeasonClubMatchesClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(NavigateToClubMatches);

            ViewSeasonMapClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(NavigateToMap);

            ViewSeasonReviewsClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(NavigateToReviews);

            UpdateLocationClickedCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(NavigateToUpdateLocation);
        }

        private async System.Threading.Tasks.Task NavigateToUpdateLocation()
        {
            // Unlike the other targets, the location editor gets no parameters.
            await _navigation.NavigateAsync($"EditLocationPage");
        }

        private async System.Threading.Tasks.Task NavigateToMatches()
        {
            // This handler and NavigateToClubMatches send the same keys and differ only in
            // filterByClub, which is false here and true there.
            var p = new NavigationParameters
                {
                    {"seasonStartYear", Season.StartYear},
                    {"filterByClub", false },
                    { "userId", _userId}
                };

            await _navigation.NavigateAsync($"MatchesPage", p);
        }

        private async System.Threading.Tasks.Task NavigateToClubMatches()
        {
            var p = new NavigationParameters
                {
                    {"seasonStartYear", Season.StartYear},
                    {"filterByClub", true },
                    { "userId", _userId}
                };

            // Navigation happens only when the club has at least one recorded result; with no
            // wins, losses or draws the command completes without doing anything.
            if (ClubWins + ClubLosses + ClubDraws > 0)
            {
                await _navigation.NavigateAsync($"MatchesPage", p);
            }
        }

        private async System.Threading.Tasks.Task NavigateToMap()
        {
            var p = new NavigationParameters
                {
                    {"seasonStartYear", Season.StartYear},
                    { "userId", _userId}
                };

            await _navigation.NavigateAsync($"MapDistancePage", p);
        }

        private async System.Threading.Tasks.Task NavigateToReviews()
        {
            var p = new NavigationParameters
                {
                    {"seasonStartYear", Season.StartYear},
                    { "userId", _userId}
                };

            await _navigation.NavigateAsync($"ReviewsPage", p);
        }

        private int ConvertToMiles(double meters)
        {
            // Meters are divided by 1609.34, and Convert.ToInt32 rounds to the nearest integer
            // with halves going to the even neighbour; 16093.4 meters gives 10.
            return Convert.ToInt32(meters / 1609.34);
        }

        private int ConvertToKilometers(double meters)
        {
            // Same rounding as ConvertToMiles: 25500 meters is 25.5 km and becomes 26, while 24500
            // becomes 24.
            return Convert.ToInt32(meters / 1000);
        }

        public List<DataPoint> MatchHistory
        {
            get => _matchHistory; set => SetProperty(ref _matchHistory, value);
        }

        public Season Season { get => _seasonStats.Season; }
        /// <summary>
        /// The end year is cut to its last two digits without padding, so 2023 to 2024 gives
        /// 2023/24 but 2008 to 2009 gives 2008/9.
        /// </summary>
        public string SeasonName { get => $"{_seasonStats.Season.StartYear}/{ _seasonStats.Season.EndYear % 100 }"; }

        public int TotalMatches { get => _seasonStats.TotalMatches; }
        public int TotalLeagueMatches { get => _seasonStats.TotalLeagueMatches; }
        public int TotalCupMatches { get => _seasonStats.TotalCupMatches; }
        public int TotalFriendlyMatches { get => _seasonStats.TotalFriendlyMatches; }

        public int ClubWins { get => _seasonStats.ClubWins; }
        public int ClubLosses { get => _seasonStats.ClubLosses; }
        public int ClubDraws { get => _seasonStats.ClubDraws; }
        public int ClubGoalsScored { get => _seasonStats.ClubGoalsScored; }
        public int ClubGoalsConceded { get => _seasonStats.ClubGoalsConceded; }
        public int TotalGoalsSeen { get => _seasonStats.TotalGoalsSeen; }
        public bool ShowClubStatsSection
        {
            get => _showClubStatsSection;
            set => SetProperty(ref _showClubStatsSection, value);
        }
        public bool IsCurrentSeason
        {
            get => _isCurrentSeason;
            set => SetProperty(ref _isCurrentSeason, value);
        }
        /// <summary>
        /// Assigned once in the constructor from the distance type; it raises no change
        /// notification.
        /// </summary>
        public string TotalDistanceTravelledLabel { get; set; }

        public List<PhotoPlaceholderViewModel> Photos { get; }

        public bool ShowDistanceStatsSection
        {
            get => _showDistanceStatsSection;
            set => SetProperty(ref _showDistanceStatsSection, value);
        }

        public List<ViewedClub> TopClubs { get; }

        public bool ShowReviewsStatsSection
        {
            get => _showReviewsStatsSection;
            set => SetProperty(ref _showReviewsStatsSection, value);
        }
        public bool ShowTopClubsStatsSection
        {
            get => _shoTopClubsStatsSection;
            set => SetProperty(ref _shoTopClubsStatsSection, value);
        }
        public int TotalReviews { get => _seasonStats.TotalReviews; }
        /// <summary>
        /// decimal.Round to one place rounds halves to even, so an average of 3.25 shows as 3.2 and
        /// 3.35 as 3.4.
        /// </summary>
        public decimal AverageReview { get => decimal.Round(Convert.ToDecimal(_seasonStats.AverageReview), 1); }

        /// <summary>
        /// This handler is public, unlike the others, and the season picker receives only the user
        /// id, not the current season.
        /// </summary>
        public async System.Threading.Tasks.Task SelectClicked()
        {
            var p = new NavigationParameters
                {
                    {"userId", _userId}
                };

            await _navigation.NavigateAsync($"SeasonSelectionPage", p);
        }

        public IEnumerable<MapLocationViewModel> Locations { get => _locations; }
        /// <summary>
        /// Set once in the constructor; there is no setter or change notification.
        /// </summary>
        public Xamarin.Forms.BetterMaps.MapSpan MapSpanSource { get; }

        public System.Windows.Input.ICommand ViewSeasonMatchesClickedCommand { get; }
        public System.Windows.Input.ICommand ViewSeasonClubMatchesClickedCommand { get; }
        public System.Windows.Input.ICommand ViewSeasonMapClickedCommand { get; }
        public System.Windows.Input.ICommand ViewSeasonReviewsClickedCommand { get; }
        public System.Windows.Input.ICommand UpdateLocationClickedCommand { get; }
    }
}
