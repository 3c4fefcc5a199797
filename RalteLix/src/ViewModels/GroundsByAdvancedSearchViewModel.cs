/*
 * Lets the user search grounds by a free-text phrase and then save pending visit changes.
 * SearchCommand passes the current SearchTerm to LoadGrounds. LoadGrounds fetches the visit list
 * and an advanced club search on a worker thread, maps each hit to a GroundSummaryViewModel and
 * hands the list to the UI thread. SaveClickedCommand runs SaveChanges, which commits the visit
 * changes queued in the visits service and, on success, clears IsDirty and raises a toast whose
 * action selects the profile tab. IsLoading and IsSaving mark the two operations while they run.
 */
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Common.Utilities.Comparers;
using RalteLix.Models;
using RalteLix.Services.Interfaces;
using RalteLix.Utilities;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using Prism.Navigation.TabbedPages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    public class GroundsByAdvancedSearchViewModel : GroundGroupSelectionBase
    {
        #region Services

        private IFollowsService FollowsSvc;
        private IContactsService ContactsSvc;
        private IErrorService ToastSvc;

        #endregion

        #region Commands

        public System.Windows.Input.ICommand SearchCommand { get; }

        public System.Windows.Input.ICommand SaveClickedCommand { get; }

        #endregion

        #region Constructor
        public GroundsByAdvancedSearchViewModel(IAnalyticsLoggingService analyticsLoggingService, IErrorService toastService, IContactsService contacts, IFollowsService follows, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, TinyMessenger.ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            FollowsSvc = follows;
            ContactsSvc = contacts;
            ToastSvc = toastService;

            SaveClickedCommand = new AsyncCommand(SaveChanges);

            // The lambda reads SearchTerm each time the command executes, so the phrase used is
            // whatever the view has bound at that moment, not the value at construction.
            SearchCommand = new AsyncCommand(async () => await LoadGrounds(this.SearchTerm));
        }
        #endregion

        #region Methods

        /// <summary>
        /// Do appropriate things when navigating from this page.
        /// </summary>
        /// <param name="parameters"></param>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// view analytics.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The screen view is logged on every arrival at the page, including returns from other
            // pages.
            LogScreenView("Grounds - Search");
        }

        #endregion

        #region Properties

        private bool _itemsToShow;
        public bool ItemsToShow
        {
            get => _itemsToShow;
            set => SetProperty(ref _itemsToShow, value);
        }


        public int CompetitionId { get; set; }

        public string CompetitionName
        {
            get => _competitionName;
            set => SetProperty(ref _competitionName, value);
        }


        private IEnumerable<VisitedGroundViewModel> JoinGrounds(VisitedGroundViewModel g, IEnumerable<VisitedGroundViewModel> gs)
        {
            // Union puts g first and then appends the items of gs, dropping any item equal to one
            // already yielded under the type's default equality.
            return new VisitedGroundViewModel[] { g }.Union(gs);
        }

        private string GetKey(int groundId, int visitType)
        {
            // Builds a key from ground and visit type; for example, ground 12 with visit type 1
            // gives "12_1".
            return $"{groundId}_{visitType}";
        }

        private async Task LoadGrounds(string phrase)
        {
            IsLoading = true;
            // The loading work runs on the thread pool. The UI update is only queued with
            // BeginInvokeOnMainThread, so this await can finish before Results is actually
            // replaced.
            await Task.Run(async () =>
            {
                try
                {
                    var visits = await Visits.Visits(false);
                    // The key joins ground id and visit type. If two visits share that pair,
                    // ToDictionary throws and the search ends in the catch below, leaving the
                    // previous Results in place.
                    var dictionaryVisits = visits.ToDictionary(x => GetKey(x.GroundId, x.VisitType));

                    var userId = Authentication.CurrentUser.GetUserId();

                    var results = await Clubs.SearchAdvanced(phrase, 0, 30);

                    // The club shown is the first of the ground's current clubs followed by its
                    // history clubs. If a ground has neither, First throws; a badge value the Uri
                    // constructor rejects also throws. Either case aborts the whole search.
                    var grounds = results.Items.Select(g => new GroundSummaryViewModel(NavigationService)
                    {
                        GroundName = g.Name,
                        ClubName = g.Clubs.Union(g.HistoryClubs).First().Name,
                        ClubId = g.Clubs.Union(g.HistoryClubs).First().Id,
                        BadgeUri = new Uri(g.Clubs.Union(g.HistoryClubs).First().BadgeUri),
                        GroundId = g.Id,
                        GroundIsActive = g.IsActive,
                    }).ToList();

                    // Results is bound to the UI, so it is set on the main thread. The projection
                    // is built once above, inside the try.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Results = grounds.ToObservableCollection();
                        // ItemsToShow is false when the search returns nothing, while
                        // DisplayResults is still set to true.
                        ItemsToShow = grounds.Count() > 0;
                        IsLoading = false;
                        DisplayResults = true;
                    });
                }
                catch(Exception ex)
                {
                    // The failure goes to App Center crash reporting. Results and DisplayResults
                    // keep their earlier values.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    IsLoading = false;
                }
                
            });
            
        }

        private System.Collections.ObjectModel.ObservableCollection<GroundSummaryViewModel> _results;
        public System.Collections.ObjectModel.ObservableCollection<GroundSummaryViewModel> Results 
        {
            get => _results;
            set => SetProperty(ref _results, value);
        }

        /// <summary>
        /// Commits every pending visit change in one call. IsDirty is reset only after a
        /// successful commit; on a failure the error is reported and IsSaving is reset.
        /// </summary>
        private async Task SaveChanges()
        {
            IsSaving = true;
            // IsDirty and IsSaving are only changed after BatchCommit returns, so a failed commit
            // leaves the pending changes marked as unsaved.
            await Task.Run(async () =>
            {
                try
                {
                    await Visits.BatchCommit();
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    Device.BeginInvokeOnMainThread(() => this.IsSaving = false);
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.IsDirty = false;
                    this.IsSaving = false;
                    // Tapping the toast action runs SwitchToProfile.
                    ToastSvc.RaiseSuccess("Your grounds have been updated", "", async () => { await SwitchToProfile(); });
                });
            });
        }

        private bool _displayResults;
        public bool DisplayResults
        {
            get => _displayResults;
            set => SetProperty(ref _displayResults, value);
        }

        private string _competitionName;
        private string _searchTerm;
        public string SearchTerm
        {
            get => _searchTerm;
            set => SetProperty(ref _searchTerm, value);
        }

        private async Task SwitchToProfile()
        {
            // Selects the tab whose page is named "ProfilePage" through Prism's tabbed-page
            // navigation extension.
            await NavigationService.SelectTabAsync("ProfilePage");
        }

        private void EvaluateIfDirty()
        {
            this.IsDirty = Visits.IsDirty();
        }
        #endregion
    }
}
