/*
 * Loads one achievement for a user, given through navigation, and turns it into a summary, a list
 * of ground rows and a set of coloured map locations. A ground counts as visited when its id
 * appears in the achievement's visits. For pro users with at least one ground, it builds a small
 * map that ignores touches and adds it to the container exposed by View. The same locations go to
 * a full map page on request. IsDirty mirrors whether the shared visits service holds unsent
 * visits, which SaveClickedCommand sends in one batch.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TinyMessenger;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.BetterMaps;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// One achievement for one user: its progress, its grounds and, for pro users, a map of them
    /// (visited grounds in one tint, the rest as unvisited).
    /// </summary>
    public class ProgressDetailViewModel : PrismBaseViewModel, IHasMapViewModel
    {
        private readonly IAchievementsService _achievements;
        private readonly IEntitlementsService _entitlements;
        private AchievementSummaryViewModel _summary;
        private List<GroundSummaryViewModel> _grounds;
        private List<MapLocationViewModel> _locations = new List<MapLocationViewModel>();
        private bool _showMap;
        private bool _isLoaded;
        private bool _isDirty;

        public ProgressDetailViewModel(IAchievementsService achievements, IEntitlementsService entitlements, IAnalyticsLoggingService analyticsLoggingService, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, ITinyMessengerHub messaging)
            : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            _achievements = achievements;
            _entitlements = entitlements;
            SaveClickedCommand = new AsyncCommand(SaveClicked);
            // Opens the subscription page inside a new navigation page.
            SubscribeClickedCommand = new AsyncCommand(() => NavigationService.NavigateAsync("NavigationPage/EditSubscriptionPage"));
            ViewMapClickedCommand = new AsyncCommand(ViewMapClicked);
        }

        /// <summary>
        /// Set by the page so the map can be added; if it is still null when loading finishes, no
        /// map is added.
        /// </summary>
        public IHasMap View { get; set; }
        public int UserId { get; set; }
        public Guid AchievementId { get; set; }
        public ICommand SaveClickedCommand { get; }
        public ICommand SubscribeClickedCommand { get; }
        public ICommand ViewMapClickedCommand { get; }

        public AchievementSummaryViewModel AchievementDetailSummary { get => _summary; set => SetProperty(ref _summary, value); }
        public List<GroundSummaryViewModel> Grounds { get => _grounds; set => SetProperty(ref _grounds, value); }
        public bool ShowMap { get => _showMap; set => SetProperty(ref _showMap, value); }
        public bool IsLoaded { get => _isLoaded; set => SetProperty(ref _isLoaded, value); }
        public bool IsDirty { get => _isDirty; set => SetProperty(ref _isDirty, value); }

        /// <summary>
        /// LoadData catches its own errors, so nothing escapes this async void override.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Only a new navigation loads, so returning from the map or subscription page keeps
            // the data and does not add a second map.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // Without "userId", the signed-in user's own progress is shown.
                UserId = parameters.ContainsKey("userId") ? parameters.GetValue<int>("userId") : Authentication.CurrentUser.Id;
                AchievementId = parameters.GetValue<Guid>("achievementId");
                LogScreenView("Progress Detail");
                await LoadData();
            }
        }

        private async Task LoadData()
        {
            IsLoading = true;
            try
            {
                var detail = await _achievements.AchievementDetail(UserId, AchievementId);
                var pro = await _entitlements.GetIsProUser();
                // A null visit or ground list counts as empty, so an achievement with nothing
                // recorded shows no rows and no map.
                var visited = new HashSet<int>((detail.Visits ?? new List<VisitCompact>()).Select(v => v.GroundId));

                AchievementDetailSummary = new AchievementSummaryViewModel(detail, NavigationService, UserId);
                // An empty badge uri gives a null BadgeUri. A malformed one makes new Uri throw,
                // which ends the load in the catch below with IsLoaded still false.
                Grounds = (detail.Grounds ?? new List<Ground>()).Select(g => new GroundSummaryViewModel(NavigationService)
                {
                    GroundId = g.Id,
                    GroundName = g.Name,
                    GroundIsActive = g.IsActive,
                    ClubId = g.HomeOfClubId,
                    ClubName = g.HomeOfClub?.Name,
                    BadgeUri = string.IsNullOrEmpty(g.HomeOfClub?.BadgeUri) ? null : new Uri(g.HomeOfClub.BadgeUri)
                }).ToList();
                // Locations follow the same order as Grounds, and each colour depends only on
                // whether the ground's id is in visited.
                _locations = (detail.Grounds ?? new List<Ground>()).Select(g => new MapLocationViewModel("", g.Name,
                    visited.Contains(g.Id) ? ColourConstants.CURRENT_GROUND_TINT : ColourConstants.UNVISITED_GROUND,
                    new Position(g.Latitude, g.Longitude))).ToList();

                // The map is a pro feature; others see the blurred map with the subscribe button.
                ShowMap = pro && _locations.Any();
                if (ShowMap && View != null)
                {
                    // Centred on the last ground with a 200-mile radius; each pin binds to its
                    // location's Description, Position and Colour.
                    var map = new Map(MapSpan.FromCenterAndRadius(_locations.Last().Position, Distance.FromMiles(200)))
                    {
                        ItemsSource = _locations,
                        HeightRequest = 150,
                        InputTransparent = true,
                        ItemTemplate = new DataTemplate(() =>
                        {
                            var pin = new Pin();
                            pin.SetBinding(Pin.LabelProperty, "Description");
                            pin.SetBinding(Pin.PositionProperty, "Position");
                            pin.SetBinding(Pin.TintColorProperty, "Colour");
                            return pin;
                        })
                    };
                    View.MapContainer.Children.Add(map);
                }

                // Read after loading, so the save option reflects visits already batched in the
                // shared visits service.
                IsDirty = Visits.IsDirty();
                // Set only when the whole load succeeded.
                IsLoaded = true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            finally
            {
                // Cleared whether or not the load failed.
                IsLoading = false;
            }
        }

        private Task ViewMapClicked()
        {
            // Passes the same location list the small map uses, titled with the achievement name,
            // or with null before loading has finished.
            var p = new NavigationParameters
            {
                { "mapinfo", new TitledMapViewModel { Title = AchievementDetailSummary?.Name, Locations = _locations } }
            };
            return NavigationService.NavigateAsync("MapDistancePage", p);
        }

        /// <summary>Sends the visits ticked but not yet sent.</summary>
        private async Task SaveClicked()
        {
            IsSaving = true;
            try
            {
                // A failed commit is tracked but not shown; IsDirty is re-read afterwards, so
                // visits that are still unsent keep the save option.
                await Visits.BatchCommit();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            IsDirty = Visits.IsDirty();
            IsSaving = false;
        }
    }
}
