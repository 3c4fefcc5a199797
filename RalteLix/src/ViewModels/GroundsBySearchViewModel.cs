/*
 * Runs a club search on request and shows the matches as groups of grounds, combined with the
 * user's recorded visits through the base class's grouping. Each search fetches the visits first
 * and then the clubs, builds the groups off the UI thread, and sets the bound results on the main
 * thread. Marked changes stay pending until the save command commits them all at once. After a
 * successful save, a success message carries an action that switches to the profile tab.
 */
using RalteLix.Common.Communication;
using RalteLix.Services.Interfaces;
using RalteLix.ViewModels.Partials;
using Prism.Navigation;
using Prism.Navigation.TabbedPages;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RalteLix.ViewModels
{
    /// <summary>
    /// Search by team: each club found is listed with its current and former grounds, so visits can
    /// be marked and then saved together, as on GroundsByClubPage.
    /// </summary>
    public class GroundsBySearchViewModel : GroundGroupSelectionBase
    {
        private IErrorService ToastSvc;

        public System.Windows.Input.ICommand SearchCommand { get; }

        public System.Windows.Input.ICommand SaveClickedCommand { get; }

        public GroundsBySearchViewModel(IAnalyticsLoggingService analyticsLoggingService, IErrorService toastService, INavigationService navigationService, IAuthenticationService authentication, IUserRegionService userRegions, IProfileService profiles, IAvatarService avatars, IClubDataService clubs, IVisitsService visits, TinyMessenger.ITinyMessengerHub messaging) : base(navigationService, analyticsLoggingService, authentication, userRegions, profiles, avatars, clubs, visits, messaging)
        {
            ToastSvc = toastService;

            SaveClickedCommand = new AsyncCommand(SaveChanges);
            // Reads SearchTerm when the command runs, so it searches for whatever the entry holds
            // at that moment.
            SearchCommand = new AsyncCommand(async () => await LoadGrounds(this.SearchTerm));
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            LogScreenView("Grounds - Search");
        }

        private bool _itemsToShow;
        public bool ItemsToShow
        {
            get => _itemsToShow;
            set => SetProperty(ref _itemsToShow, value);
        }

        /// <summary>
        /// Becomes true after the first completed search and stays true. This lets the view tell
        /// "not searched yet" apart from a search with no matches, which ItemsToShow reports.
        /// </summary>
        private bool _displayResults;
        public bool DisplayResults
        {
            get => _displayResults;
            set => SetProperty(ref _displayResults, value);
        }

        private string _searchTerm;
        public string SearchTerm
        {
            get => _searchTerm;
            set => SetProperty(ref _searchTerm, value);
        }

        /// <summary>
        /// The clubs found, each as a group of its grounds.
        /// </summary>
        private async Task LoadGrounds(string phrase)
        {
            IsBusy = true;
            await Task.Run(async () =>
            {
                try
                {
                    // The user's visits are loaded before the search so the groups can show which
                    // grounds are already visited.
                    var visits = await Visits.Visits(false);

                    var clubs = await Clubs.Search(phrase);

                    var groundGroups = GroupByClub(clubs, visits);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Grounds = groundGroups;
                        ItemsToShow = groundGroups.Count > 0;
                        DisplayResults = true;
                        IsBusy = false;
                    });
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    // On failure the previous results and flags stay as they were; only the busy
                    // state ends.
                    Device.BeginInvokeOnMainThread(() => IsBusy = false);
                }
            });
        }

        /// <summary>
        /// Commits every pending visit change in one call.
        /// </summary>
        private async Task SaveChanges()
        {
            IsSaving = true;
            try
            {
                // Awaiting Task.Run passes a failed commit back out here, so the catch below
                // receives it.
                await Task.Run(async () =>
                {
                    await Visits.BatchCommit();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.IsDirty = false;
                        this.IsSaving = false;
                        // The callback given to the toast switches to the profile tab when the
                        // toast invokes it.
                        ToastSvc.RaiseSuccess("Your grounds have been updated", "", async () => { await SwitchToProfile(); });
                    });
                });
            }
            catch (Exception)
            {
                // A failed save only clears IsSaving; IsDirty is left unchanged and no message is
                // shown.
                Device.BeginInvokeOnMainThread(() => { this.IsSaving = false; });
            }
        }

        private async Task SwitchToProfile()
        {
            await NavigationService.SelectTabAsync("ProfilePage");
        }
    }
}
